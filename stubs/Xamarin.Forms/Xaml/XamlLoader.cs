// Stand-in for Xamarin.Forms.Xaml: the run-time XAML loader (builds a page's tree from its embedded .xaml).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Xamarin.Forms also defines Skip; only Compile exists here.
    /// </summary>
    [Flags] public enum XamlCompilationOptions { Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// XamlLoader here never reads this attribute, so a page marked Compile is still built at
        /// run time from its embedded .xaml, whereas Xamarin.Forms compiles such XAML at build
        /// time.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception innerException) : base(message, innerException) { }
        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(xmlInfo != null && xmlInfo.HasLineInfo() ? $"Position {xmlInfo.LineNumber}:{xmlInfo.LinePosition}. {message}" : message, innerException) { }
    }

    public interface IMarkupExtension { object ProvideValue(IServiceProvider serviceProvider); }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType) { XamlLoader.Load(view, callingType); return view; }
    }

    public static class XamlLoader
    {
        internal const string XfNs = "http://xamarin.com/schemas/2014/forms";
        internal const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly ConcurrentDictionary<Assembly, Dictionary<string, string>> ClassMaps = new ConcurrentDictionary<Assembly, Dictionary<string, string>>();

        public static void Load(object root, Type callingType)
        {
            var asm = callingType.Assembly;
            var map = ClassMaps.GetOrAdd(asm, ScanAssembly);
            if (!map.TryGetValue(callingType.FullName, out var res))
                throw new XamlParseException($"No embedded XAML resource with x:Class=\"{callingType.FullName}\" in assembly {asm.GetName().Name}");
            using var s = asm.GetManifestResourceStream(res);
            using var r = new StreamReader(s);
            Load(root, r.ReadToEnd(), res, callingType.Assembly);
        }

        static void Load(object root, string xaml, string file, Assembly local)
        {
            XDocument doc;
            try { doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo); }
            catch (XmlException e) { throw new XamlParseException($"{file}: {e.Message}", e); }
            new Builder(file, local, root).LoadRoot(doc.Root);
        }

        static Dictionary<string, string> ScanAssembly(Assembly asm)
        {
            var map = new Dictionary<string, string>();
            foreach (var name in asm.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
            {
                try
                {
                    using var s = asm.GetManifestResourceStream(name);
                    using var xr = XmlReader.Create(s);
                    xr.MoveToContent();
                    var cls = xr.GetAttribute("Class", XNs);
                    if (cls != null && !map.ContainsKey(cls)) map[cls] = name;
                }
                catch (XmlException) { }
            }
            return map;
        }
    }

    internal sealed class XamlDefer : Exception { public XamlDefer(string name) : base(name) { } }

    internal sealed class Frame
    {
        public readonly object Obj; public readonly Frame Up;
        public Frame(object obj, Frame up) { Obj = obj; Up = up; }
    }

    internal sealed class Builder
    {
        readonly string _file; readonly Assembly _local; readonly object _root;
        readonly NameScope _scope = new NameScope();
        readonly Builder _outer;
        readonly List<Action> _pending = new List<Action>();
        static readonly ConcurrentDictionary<string, Type> TypeCache = new ConcurrentDictionary<string, Type>();

        public Builder(string file, Assembly local, object root, Builder outer = null) { _file = file; _local = local; _root = root; _outer = outer; }

        XamlParseException Error(string msg, IXmlLineInfo li, Exception inner = null) => new XamlParseException($"{msg} (in {_file})", li, inner);

        public void LoadRoot(XElement el)
        {
            if (_root is BindableObject b) NameScope.SetNameScope(b, _scope);
            Populate(_root, el, new Frame(_root, null));
            RunPending();
        }

        object BuildTemplate(XElement el, Frame frame)
        {
            var b = new Builder(_file, _local, _root, this);
            var o = b.Build(el, frame);
            if (o is BindableObject bo) NameScope.SetNameScope(bo, b._scope);
            b.RunPending();
            return o;
        }

        void RunPending()
        {
            foreach (var a in _pending.ToList())
            {
                try { a(); }
                catch (XamlDefer d) { throw Error($"Can not find the object referenced by `{d.Message}`", null); }
            }
            _pending.Clear();
        }

        object FindName(string name)
        {
            for (var b = this; b != null; b = b._outer)
            {
                var o = b._scope.FindByName(name);
                if (o != null) return o;
            }
            throw new XamlDefer(name);
        }

        Type ResolveType(string ns, string name, IXmlLineInfo li)
        {
            var key = ns + "|" + name;
            if (TypeCache.TryGetValue(key, out var t)) return t;
            t = FindType(ns, name);
            if (t == null) throw Error($"Type {name} not found in xmlns {ns}", li);
            TypeCache[key] = t;
            return t;
        }

        Type FindType(string ns, string name)
        {
            if (ns == XamlLoader.XNs)
            {
                // Only these five x: types are known here; Xamarin.Forms also accepts others such
                // as x:Single, x:Int64, x:Char, x:DateTime, x:TimeSpan and x:Array.
                switch (name)
                {
                    case "String": return typeof(string);
                    case "Int32": return typeof(int);
                    case "Double": return typeof(double);
                    case "Boolean": return typeof(bool);
                    case "Object": return typeof(object);
                    default: return null;
                }
            }
            if (ns == XamlLoader.XfNs || string.IsNullOrEmpty(ns))
                return typeof(Element).Assembly.GetType("Xamarin.Forms." + name) ?? typeof(Element).Assembly.GetType("Xamarin.Forms.Xaml." + name);
            string clr = null, asmName = null;
            foreach (var part in ns.Split(';'))
            {
                var p = part.Trim();
                if (p.StartsWith("clr-namespace:")) clr = p.Substring(14);
                else if (p.StartsWith("using:")) clr = p.Substring(6);
                else if (p.StartsWith("assembly=")) asmName = p.Substring(9);
            }
            // Besides the forms URI, only clr-namespace: and using: forms resolve here;
            // Xamarin.Forms also maps URIs declared with XmlnsDefinitionAttribute, which this stub
            // never consults.
            if (clr == null) return null;
            var full = clr + "." + name;
            var found = _local.GetType(full);
            if (found != null) return found;
            if (asmName != null) { try { found = Assembly.Load(new AssemblyName(asmName)).GetType(full); } catch (Exception) { } }
            if (found != null) return found;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic) continue;
                found = a.GetType(full);
                if (found != null) return found;
            }
            return null;
        }

        Type ResolveTypeName(string qualified, XElement scope, IXmlLineInfo li)
        {
            qualified = qualified.Trim();
            if (qualified.StartsWith("{x:Type ") || qualified.StartsWith("{Type ")) qualified = qualified.Substring(qualified.IndexOf(' ') + 1).TrimEnd('}').Trim();
            var i = qualified.IndexOf(':');
            var ns = i < 0 ? scope.GetDefaultNamespace().NamespaceName : scope.GetNamespaceOfPrefix(qualified.Substring(0, i))?.NamespaceName;
            if (ns == null) throw Error($"Undeclared xmlns prefix in {qualified}", li);
            return ResolveType(ns, i < 0 ? qualified : qualified.Substring(i + 1), li);
        }

        static bool IsIgnoredNs(string ns) => ns == "http://xamarin.com/schemas/2014/forms/design" || ns == "http://schemas.openxmlformats.org/markup-compatibility/2006";

        object Build(XElement el, Frame frame)
        {
            var type = ResolveType(el.Name.NamespaceName, el.Name.LocalName, el);
            if (type == typeof(DataTemplate))
            {
                var content = el.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains('.'));
                var dt = new DataTemplate();
                if (content != null) dt.LoadTemplate = () => BuildTemplate(content, frame);
                RegisterName(dt, el);
                return dt;
            }
            if (el.Name.NamespaceName == XamlLoader.XNs || (!el.HasElements && !string.IsNullOrWhiteSpace(el.Value) && ContentProperty(type) == null))
            {
                var v = Convert(el.Value.Trim(), type, null, el, el);
                RegisterName(v, el);
                return v;
            }
            object obj;
            // Objects are always made with a parameterless constructor, except that Style takes
            // its TargetType; Xamarin.Forms can also build them through x:Arguments or
            // x:FactoryMethod.
            try
            {
                if (type == typeof(Style))
                {
                    var tt = el.Attribute("TargetType")?.Value ?? throw Error("Style needs a TargetType", el);
                    obj = new Style(ResolveTypeName(tt, el, el));
                }
                else obj = Activator.CreateInstance(type, true);
            }
            catch (XamlParseException) { throw; }
            catch (Exception e) { throw Error($"Cannot create an instance of {type.FullName}: {(e.InnerException ?? e).Message}", el, e); }
            Populate(obj, el, new Frame(obj, frame));
            if (obj is BindableObject bo && !(obj is Application) && FindResource(bo.GetType().FullName, frame, out var st) && st is Style style && !(obj is Page))
                style.Apply(bo, true);
            return obj;
        }

        void RegisterName(object obj, XElement el)
        {
            var n = el.Attribute(XName.Get("Name", XamlLoader.XNs))?.Value;
            if (n == null) return;
            try { _scope.RegisterName(n, obj); } catch (ArgumentException e) { throw Error(e.Message, el); }
            if (obj is Element e2 && e2.StyleId == null) e2.StyleId = n;
            if (obj is VisualStateGroup g && g.Name == null) g.Name = n;
            if (obj is VisualState vs && vs.Name == null) vs.Name = n;
        }

        void Populate(object obj, XElement el, Frame frame)
        {
            RegisterName(obj, el);
            foreach (var a in el.Attributes())
            {
                if (a.IsNamespaceDeclaration) continue;
                var ns = a.Name.NamespaceName;
                // Every attribute in the x: namespace is skipped here (x:Name and x:Key are read
                // elsewhere), so x:FactoryMethod, x:TypeArguments and x:DataType have no effect,
                // unlike Xamarin.Forms.
                if (ns == XamlLoader.XNs || IsIgnoredNs(ns)) continue;
                if (obj is Style && a.Name.LocalName == "TargetType") continue;
                var name = a.Name.LocalName; var raw = a.Value; var attr = a;
                void Assign()
                {
                    if (name.Contains('.'))
                    {
                        var dot = name.LastIndexOf('.');
                        var ownerNs = string.IsNullOrEmpty(ns) ? el.GetDefaultNamespace().NamespaceName : ns;
                        var owner = ResolveType(ownerNs, name.Substring(0, dot), attr);
                        SetMember(obj, owner, name.Substring(dot + 1), raw, el, attr, frame, true);
                    }
                    else SetMember(obj, obj.GetType(), name, raw, el, attr, frame, false);
                }
                try { Assign(); } catch (XamlDefer) { _pending.Add(Assign); }
            }
            var content = ContentProperty(obj.GetType());
            foreach (var node in el.Nodes())
            {
                if (node is XText text && !(node is XCData) && string.IsNullOrWhiteSpace(text.Value)) continue;
                if (node is XText t2)
                {
                    if (content == null) throw Error($"Text content not allowed in {obj.GetType().Name}", el);
                    SetMember(obj, obj.GetType(), content, t2.Value.Trim(), el, el, frame, false);
                    continue;
                }
                if (!(node is XElement child)) continue;
                var local = child.Name.LocalName;
                var dotIdx = local.IndexOf('.');
                if (dotIdx > 0)
                {
                    var owner = ResolveType(child.Name.NamespaceName, local.Substring(0, dotIdx), child);
                    var prop = local.Substring(dotIdx + 1);
                    bool attached = !owner.IsAssignableFrom(obj.GetType());
                    var kids = child.Elements().ToList();
                    if (kids.Count == 0 && !string.IsNullOrWhiteSpace(child.Value)) { SetMember(obj, attached ? owner : obj.GetType(), prop, child.Value.Trim(), el, child, frame, attached); continue; }
                    var existing = attached ? null : GetCollection(obj, prop);
                    if (existing != null && (kids.Count != 1 || !IsAssignableTo(kids[0], MemberType(obj.GetType(), prop)) || !CanSet(obj.GetType(), prop)))
                    {
                        var f2 = existing is ResourceDictionary ? new Frame(existing, frame) : frame;
                        foreach (var k in kids) AddChild(existing, Build(k, f2), k);
                    }
                    else if (kids.Count == 1) SetMember(obj, attached ? owner : obj.GetType(), prop, Build(kids[0], frame), el, kids[0], frame, attached);
                    else throw Error($"Property element {local} has {kids.Count} children", child);
                    continue;
                }
                var value = Build(child, frame);
                if (content != null)
                {
                    var coll = GetCollection(obj, content);
                    if (coll != null && !(IsAssignableTo(child, MemberType(obj.GetType(), content)) && CanSet(obj.GetType(), content))) AddChild(coll, value, child);
                    else SetMember(obj, obj.GetType(), content, value, el, child, frame, false);
                }
                else if (obj is ResourceDictionary || obj is IList || AddMethod(obj) != null) AddChild(obj, value, child);
                else throw Error($"Cannot add content to {obj.GetType().Name}: no ContentProperty", child);
            }
            if (obj is Setter setter && setter.Value is string sv && setter.Property != null && setter.Property.ReturnType != typeof(string))
                setter.Value = Convert(sv, setter.Property.ReturnType, null, el, el);
        }

        bool IsAssignableTo(XElement el, Type t)
        {
            if (t == null) return false;
            try { var et = ResolveType(el.Name.NamespaceName, el.Name.LocalName, el); return t.IsAssignableFrom(et); }
            catch (XamlParseException) { return false; }
        }

        static string ContentProperty(Type t) => t.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name
            ?? (typeof(Setter).IsAssignableFrom(t) ? "Value" : null);

        static PropertyInfo ClrProperty(Type t, string name)
        {
            for (var x = t; x != null; x = x.BaseType)
            {
                var p = x.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static BindableProperty FindBP(Type t, string name)
        {
            for (var x = t; x != null; x = x.BaseType)
            {
                var f = x.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && f.FieldType == typeof(BindableProperty)) return (BindableProperty)f.GetValue(null);
            }
            return null;
        }

        static Type MemberType(Type t, string name) => ClrProperty(t, name)?.PropertyType ?? FindBP(t, name)?.ReturnType;
        static bool CanSet(Type t, string name) => ClrProperty(t, name)?.CanWrite ?? FindBP(t, name) != null;

        static object GetCollection(object obj, string prop)
        {
            var p = ClrProperty(obj.GetType(), prop);
            object v = p != null && p.CanRead ? p.GetValue(obj) : obj is BindableObject b && FindBP(obj.GetType(), prop) is BindableProperty bp ? b.GetValue(bp) : null;
            if (v is string) return null;
            return v is ResourceDictionary || v is IList || (v != null && AddMethod(v) != null) ? v : null;
        }

        static MethodInfo AddMethod(object o) => o.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && !(o is string) && o is IEnumerable);

        void AddChild(object container, object value, XElement childEl)
        {
            var key = childEl.Attribute(XName.Get("Key", XamlLoader.XNs))?.Value;
            if (container is ResourceDictionary rd)
            {
                if (key != null) rd[key] = value;
                else if (value is Style s) rd.Add(s);
                else if (value is ResourceDictionary m) rd.MergedDictionaries.Add(m);
                else throw Error("Resources must have an x:Key", childEl);
                return;
            }
            if (container is IList list) { list.Add(value); return; }
            var add = AddMethod(container) ?? throw Error($"Cannot add {value?.GetType().Name} to {container.GetType().Name}", childEl);
            add.Invoke(container, new[] { value });
        }

        void SetMember(object obj, Type owner, string name, object raw, XElement el, IXmlLineInfo li, Frame frame, bool attached)
        {
            var value = raw is string s ? Markup(s, el, li, frame) : raw;
            if (attached)
            {
                var abp = FindBP(owner, name);
                if (abp != null && obj is BindableObject ab)
                {
                    if (value is BindingBase bb) ab.SetBinding(abp, bb);
                    else ab.SetValue(abp, Convert(value, abp.ReturnType, null, el, li));
                    return;
                }
                var setter = owner.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
                if (setter != null && setter.GetParameters().Length == 2)
                {
                    setter.Invoke(null, new[] { obj, Convert(value, setter.GetParameters()[1].ParameterType, null, el, li) });
                    return;
                }
                throw Error($"No attached property \"{name}\" found on {owner.FullName}", li);
            }
            var type = obj.GetType();
            if (obj is Setter st && name == "Property")
            {
                st.Property = ResolveSetterProperty((string)value, el, li, frame);
                return;
            }
            var ev = type.GetEvent(name);
            if (ev != null && value is string handler)
            {
                MethodInfo m = null;
                for (var t = _root.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == handler);
                if (m == null) throw Error($"No method {handler} with correct signature found on type {_root.GetType().FullName} (event {name})", li);
                var d = Delegate.CreateDelegate(ev.EventHandlerType, _root, m, false) ?? throw Error($"Method {handler} on {_root.GetType().FullName} does not match the signature of event {name}", li);
                ev.AddEventHandler(obj, d);
                return;
            }
            var bp = FindBP(type, name);
            if (value is BindingBase binding)
            {
                if (bp == null || !(obj is BindableObject)) throw Error($"Cannot assign a binding to \"{name}\" on {type.Name}: no BindableProperty", li);
                ((BindableObject)obj).SetBinding(bp, binding);
                return;
            }
            var p = ClrProperty(type, name);
            if (p != null && p.CanWrite && p.SetMethod.IsPublic)
            {
                p.SetValue(obj, Convert(value, p.PropertyType, p, el, li));
                return;
            }
            if (bp != null && obj is BindableObject bo) { bo.SetValue(bp, Convert(value, bp.ReturnType, p, el, li)); return; }
            if (p != null && GetCollection(obj, name) is object coll && value is IEnumerable items && !(value is string))
            {
                foreach (var it in items) ((IList)coll).Add(it);
                return;
            }
            throw Error($"No property, BindableProperty, or event found for \"{name}\" on {type.FullName}", li);
        }

        BindableProperty ResolveSetterProperty(string name, XElement el, IXmlLineInfo li, Frame frame)
        {
            var dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                var owner = ResolveTypeName(name.Substring(0, dot), el, li);
                return FindBP(owner, name.Substring(dot + 1)) ?? throw Error($"No BindableProperty {name}", li);
            }
            Type target = null;
            for (var f = frame; f != null && target == null; f = f.Up)
                target = f.Obj is Style s ? s.TargetType : f.Obj is VisualState vs ? vs.TargetType : f.Obj is VisualStateGroup g ? g.TargetType : null;
            if (target == null) throw Error($"Cannot resolve Setter Property {name}: no TargetType", li);
            return FindBP(target, name) ?? throw Error($"No BindableProperty \"{name}\" found on {target.FullName}", li);
        }

        object Convert(object value, Type t, MemberInfo member, XElement el, IXmlLineInfo li)
        {
            if (value == null || t.IsInstanceOfType(value)) return value;
            if (value is string s)
            {
                if (t == typeof(Type)) return ResolveTypeName(s, el, li);
                var r = XamlConverters.TryFromString(s, t, member, out var ok);
                if (ok) return r;
                throw Error($"Cannot convert \"{s}\" into {t.FullName}", li);
            }
            if (TypeConversion.TryConvert(value, t, out var v)) return v;
            throw Error($"Cannot assign {value.GetType().FullName} to {t.FullName}", li);
        }

        bool FindResource(string key, Frame frame, out object value)
        {
            for (var f = frame; f != null; f = f.Up)
            {
                if (f.Obj is VisualElement ve && ve.HasResources && ve.Resources.TryGetValue(key, out value)) return true;
                if (f.Obj is ResourceDictionary rd && rd.TryGetValue(key, out value)) return true;
                if (f.Obj is Application app && app.Resources.TryGetValue(key, out value)) return true;
            }
            if (_outer != null) { }
            value = null;
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out value);
        }

        object Markup(string s, XElement el, IXmlLineInfo li, Frame frame)
        {
            if (s.StartsWith("{}")) return s.Substring(2);
            if (!s.StartsWith("{")) return s;
            int pos = 0;
            return ParseExt(s, ref pos, el, li, frame);
        }

        object ParseExt(string s, ref int pos, XElement el, IXmlLineInfo li, Frame frame)
        {
            pos++;
            int start = pos;
            while (pos < s.Length && !char.IsWhiteSpace(s[pos]) && s[pos] != '}' && s[pos] != ',') pos++;
            var name = s.Substring(start, pos - start);
            var positional = new List<object>();
            var named = new Dictionary<string, object>();
            while (pos < s.Length)
            {
                while (pos < s.Length && (char.IsWhiteSpace(s[pos]) || s[pos] == ',')) pos++;
                if (pos >= s.Length) break;
                if (s[pos] == '}') { pos++; break; }
                string key = null;
                int save = pos;
                while (pos < s.Length && s[pos] != '=' && s[pos] != ',' && s[pos] != '}' && s[pos] != '{' && s[pos] != '\'' && s[pos] != '"') pos++;
                if (pos < s.Length && s[pos] == '=') { key = s.Substring(save, pos - save).Trim(); pos++; while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++; }
                else pos = save;
                object val;
                if (pos < s.Length && s[pos] == '{') val = ParseExt(s, ref pos, el, li, frame);
                else if (pos < s.Length && (s[pos] == '\'' || s[pos] == '"'))
                {
                    var q = s[pos++]; int vs = pos;
                    while (pos < s.Length && s[pos] != q) pos++;
                    val = s.Substring(vs, pos - vs); pos++;
                }
                else
                {
                    int vs = pos;
                    while (pos < s.Length && s[pos] != ',' && s[pos] != '}') pos++;
                    val = s.Substring(vs, pos - vs).Trim();
                }
                if (key != null) named[key] = val; else positional.Add(val);
            }
            return Evaluate(name, positional, named, el, li, frame);
        }

        object Evaluate(string name, List<object> pos, Dictionary<string, object> named, XElement el, IXmlLineInfo li, Frame frame)
        {
            object Arg(string key, int index = -1) => named.TryGetValue(key, out var v) ? v : index >= 0 && index < pos.Count ? pos[index] : null;
            switch (name)
            {
                case "StaticResource":
                // DynamicResource is resolved once, exactly like StaticResource, and throws when
                // the key is not found; in Xamarin.Forms it follows later changes to the resource
                // and a missing key is not an error.
                case "DynamicResource":
                    {
                        var key = (string)Arg("Key", 0);
                        if (FindResource(key, frame, out var v)) return v;
                        throw Error($"StaticResource not found for key {key}", li);
                    }
                case "x:Reference":
                case "Reference":
                    return FindName((string)Arg("Name", 0));
                case "x:Null": return null;
                case "x:Type": return ResolveTypeName((string)Arg("TypeName", 0), el, li);
                case "x:Static":
                    {
                        var member = (string)Arg("Member", 0);
                        var dot = member.LastIndexOf('.');
                        var t = ResolveTypeName(member.Substring(0, dot), el, li);
                        var mn = member.Substring(dot + 1);
                        var f = t.GetField(mn, BindingFlags.Public | BindingFlags.Static);
                        if (f != null) return f.GetValue(null);
                        var p = t.GetProperty(mn, BindingFlags.Public | BindingFlags.Static);
                        if (p != null) return p.GetValue(null);
                        throw Error($"x:Static member {member} not found", li);
                    }
                // The Light value, else Default, else Dark, is taken once; Xamarin.Forms picks by
                // the current app theme and updates the target when the theme changes.
                case "AppThemeBinding":
                    return Arg("Light") ?? Arg("Default") ?? Arg("Dark");
                case "Binding":
                    {
                        var b = new Binding((string)Arg("Path", 0) ?? Binding.SelfPath)
                        {
                            Source = Arg("Source"),
                            Converter = (IValueConverter)Arg("Converter"),
                            ConverterParameter = Arg("ConverterParameter"),
                            StringFormat = (string)Arg("StringFormat"),
                            FallbackValue = Arg("FallbackValue"),
                            TargetNullValue = Arg("TargetNullValue"),
                        };
                        if (Arg("Mode") is string m) b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), m, true);
                        return b;
                    }
            }
            var colon = name.IndexOf(':');
            var ns = colon < 0 ? el.GetDefaultNamespace().NamespaceName : el.GetNamespaceOfPrefix(name.Substring(0, colon))?.NamespaceName;
            var local = colon < 0 ? name : name.Substring(colon + 1);
            var type = ns == null ? null : FindType(ns, local + "Extension") ?? FindType(ns, local);
            if (type == null || !typeof(IMarkupExtension).IsAssignableFrom(type)) throw Error($"Markup extension {name} not supported", li);
            var ext = Activator.CreateInstance(type);
            foreach (var kv in named)
            {
                var p = ClrProperty(type, kv.Key) ?? throw Error($"No property {kv.Key} on {type.Name}", li);
                p.SetValue(ext, Convert(kv.Value, p.PropertyType, p, el, li));
            }
            // ProvideValue gets a null service provider here, so extensions that look up
            // IProvideValueTarget or other services find none, unlike Xamarin.Forms, which passes
            // a XAML service provider.
            return ((IMarkupExtension)ext).ProvideValue(null);
        }
    }

    internal static class XamlConverters
    {
        public static object TryFromString(string s, Type t, MemberInfo member, out bool ok)
        {
            ok = true;
            var u = Nullable.GetUnderlyingType(t);
            if (u != null) t = u;
            if (t == typeof(string) || t == typeof(object)) return s;
            var conv = member?.GetCustomAttribute<TypeConverterAttribute>() ?? t.GetCustomAttribute<TypeConverterAttribute>();
            if (conv != null)
            {
                var ct = Type.GetType(conv.ConverterTypeName);
                if (ct != null && Activator.CreateInstance(ct) is System.ComponentModel.TypeConverter tc) return tc.ConvertFromInvariantString(s);
            }
            var inv = CultureInfo.InvariantCulture;
            try
            {
                if (t.IsEnum)
                {
                    var parts = s.Split(',', '|').Select(p => p.Trim()).Select(p => p.Contains('.') ? p.Substring(p.LastIndexOf('.') + 1) : p);
                    return Enum.Parse(t, string.Join(",", parts), true);
                }
                if (t == typeof(bool)) return bool.Parse(s.Trim());
                if (t == typeof(double))
                {
                    if (double.TryParse(s, NumberStyles.Float, inv, out var d)) return d;
                    // Any double-typed member accepts a NamedSize name here, sized by the fixed
                    // table in Device; in Xamarin.Forms only members with a font-size converter
                    // do, and the size comes from the platform.
                    if (Enum.TryParse<NamedSize>(s.Trim(), true, out var ns)) return Device.GetNamedSize(ns, typeof(Label));
                    ok = false; return null;
                }
                if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s.Trim(), t, inv);
                if (t == typeof(Color)) return Color.Parse(s);
                if (t == typeof(Thickness)) return Thickness.Parse(s);
                if (t == typeof(LayoutOptions)) return LayoutOptions.Parse(s);
                if (t == typeof(GridLength)) return GridLength.Parse(s);
                if (t == typeof(Easing)) return Easing.Parse(s);
                if (t == typeof(Keyboard))
                {
                    var p = typeof(Keyboard).GetProperty(s.Trim().Replace("Keyboard.", ""), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                    if (p != null) return p.GetValue(null);
                    ok = false; return null;
                }
                if (t == typeof(IVisual))
                {
                    var p = typeof(VisualMarker).GetProperty(s.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                    if (p != null) return p.GetValue(null);
                    ok = false; return null;
                }
                if (t == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
                if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, inv);
                if (t == typeof(DateTime)) return DateTime.Parse(s, inv);
                if (t == typeof(IItemsLayout))
                {
                    var x = s.Trim();
                    if (x.Equals("VerticalList", StringComparison.OrdinalIgnoreCase)) return LinearItemsLayout.Vertical;
                    if (x.Equals("HorizontalList", StringComparison.OrdinalIgnoreCase)) return LinearItemsLayout.Horizontal;
                    var parts = x.Split(',');
                    if (parts[0].Trim().EndsWith("Grid", StringComparison.OrdinalIgnoreCase))
                        return new GridItemsLayout(parts.Length > 1 ? int.Parse(parts[1].Trim(), inv) : 1, parts[0].Trim().StartsWith("Horizontal", StringComparison.OrdinalIgnoreCase) ? ItemsLayoutOrientation.Horizontal : ItemsLayoutOrientation.Vertical);
                }
                var imp = t.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && t.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType == typeof(string));
                if (imp != null) return imp.Invoke(null, new object[] { s });
            }
            catch (FormatException) { }
            catch (ArgumentException) { }
            catch (OverflowException) { }
            ok = false;
            return null;
        }
    }
}
