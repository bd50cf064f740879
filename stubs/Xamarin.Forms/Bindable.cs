// Stand-in for Xamarin.Forms: bindable properties, value store and bindings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate Changed;
        internal CoerceValueDelegate Coerce;
        internal CreateDefaultValueDelegate DefaultCreator;

        /// <summary>
        /// declaringType is ignored here, and there is no validateValue or propertyChanging
        /// callback; Xamarin.Forms keeps the declaring type and calls both callbacks.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
            BindingPropertyChangedDelegate propertyChanged = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null) defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue)) defaultValue = TypeConversion.Convert(defaultValue, returnType);
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                Changed = propertyChanged, Coerce = coerceValue, DefaultCreator = defaultValueCreator
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
            BindingPropertyChangedDelegate propertyChanged = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged, coerceValue, defaultValueCreator);
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        sealed class Slot { public object Value; public bool IsSet; public BindingExpression Binding; }
        readonly Dictionary<BindableProperty, Slot> _values = new Dictionary<BindableProperty, Slot>();
        internal bool BindingContextIsLocal;
        object _inheritedContext;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject));

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => BindingContextIsLocal ? GetValue(BindingContextProperty) : _inheritedContext;
            set => SetValue(BindingContextProperty, value);
        }

        Slot GetSlot(BindableProperty p, bool create)
        {
            if (!_values.TryGetValue(p, out var s) && create) _values[p] = s = new Slot();
            return s;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (property == BindingContextProperty && !BindingContextIsLocal) return _inheritedContext;
            var s = GetSlot(property, false);
            if (s != null && s.IsSet) return s.Value;
            if (property.DefaultCreator != null)
            {
                s = GetSlot(property, true);
                s.Value = property.DefaultCreator(this); s.IsSet = true;
                return s.Value;
            }
            return property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            SetValueCore(property, value, false);
        }

        internal void SetValueFromBinding(BindableProperty property, object value) => SetValueCore(property, value, true);

        void SetValueCore(BindableProperty property, object value, bool fromBinding)
        {
            if (!TypeConversion.TryConvert(value, property.ReturnType, out var v))
            {
                if (fromBinding) return;
                throw new ArgumentException($"Value is not assignable to {property.ReturnType} ({property.PropertyName}): {value}");
            }
            if (property.Coerce != null) v = property.Coerce(this, v);
            var s = GetSlot(property, true);
            if (!fromBinding && s.Binding != null)
            {
                var m = s.Binding.Mode;
                if (m == BindingMode.OneWay || m == BindingMode.OneTime) { s.Binding.Unapply(); s.Binding = null; }
            }
            if (property == BindingContextProperty)
            {
                BindingContextIsLocal = true;
                var oldCtx = _inheritedContext;
                bool same = s.IsSet && ReferenceEquals(s.Value, v);
                s.Value = v; s.IsSet = true; _inheritedContext = v;
                if (!same) ContextChanged();
                return;
            }
            var old = s.IsSet ? s.Value : GetValue(property);
            if (Equals(old, v)) { s.Value = v; s.IsSet = true; return; }
            s.Value = v; s.IsSet = true;
            // No PropertyChanging event or propertyChanging callback is raised before the new
            // value is stored, unlike Xamarin.Forms, which raises both ahead of Changed and
            // PropertyChanged.
            property.Changed?.Invoke(this, old, v);
            OnPropertyChanged(property.PropertyName);
            if (!fromBinding) s.Binding?.PushToSource();
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            var s = GetSlot(targetProperty, true);
            s.Binding?.Unapply();
            s.Binding = null;
            // An AppThemeBinding only sets its current value once and is not kept on the slot, so
            // a later theme change alters nothing; Xamarin.Forms keeps it and follows the app
            // theme.
            if (binding is AppThemeBinding atb) { SetValue(targetProperty, atb.CurrentValue); return; }
            // Any other BindingBase, such as a MultiBinding, is dropped without effect here,
            // whereas Xamarin.Forms applies it.
            if (!(binding is Binding b)) return;
            s.Binding = new BindingExpression(b, this, targetProperty);
            if (targetProperty == BindingContextProperty) BindingContextIsLocal = true;
            s.Binding.Apply();
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null || bindable.BindingContextIsLocal) return;
            if (ReferenceEquals(bindable._inheritedContext, value)) return;
            bindable._inheritedContext = value;
            bindable.ContextChanged();
        }

        void ContextChanged()
        {
            foreach (var kv in _values.ToList())
                if (kv.Value.Binding != null && kv.Key != BindingContextProperty) kv.Value.Binding.Apply();
            OnBindingContextChanged();
            OnPropertyChanged(nameof(BindingContext));
        }

        protected virtual void OnBindingContextChanged() { }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        internal IEnumerable<BindableProperty> SetProperties => _values.Where(kv => kv.Value.IsSet || kv.Value.Binding != null).Select(kv => kv.Key);
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }
        public string Path { get; set; } = SelfPath;
        public object Source { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        internal static object Evaluate(object source, string path, out bool ok)
        {
            ok = true;
            var cur = source;
            foreach (var part in SplitPath(path))
            {
                if (cur == null) { ok = false; return null; }
                var p = FindProperty(cur.GetType(), part);
                if (p == null) { ok = false; return null; }
                cur = p.GetValue(cur);
            }
            return cur;
        }

        internal static string[] SplitPath(string path)
        {
            path = (path ?? "").Trim();
            if (path == "" || path == ".") return Array.Empty<string>();
            return path.Split('.').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        internal static PropertyInfo FindProperty(Type t, string name)
        {
            for (var x = t; x != null; x = x.BaseType)
            {
                var p = x.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                // Indexed properties are skipped and paths split only on dots, so a path such as
                // Items[0] fails here; Xamarin.Forms binding paths accept indexers.
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }
    }

    public class AppThemeBinding : BindingBase
    {
        public object Light { get; set; }
        public object Dark { get; set; }
        public object Default { get; set; }
        /// <summary>
        /// Light wins whenever it is set, so a light-and-dark pair always yields the light value;
        /// Xamarin.Forms picks the value for the requested theme.
        /// </summary>
        internal object CurrentValue => Light ?? Default ?? Dark;
    }

    internal sealed class BindingExpression
    {
        public readonly Binding Binding;
        readonly BindableObject _target;
        readonly BindableProperty _property;
        readonly List<INotifyPropertyChanged> _subs = new List<INotifyPropertyChanged>();
        object _leaf; PropertyInfo _leafProp; bool _applying; bool _active;

        public BindingExpression(Binding binding, BindableObject target, BindableProperty property) { Binding = binding; _target = target; _property = property; }

        public BindingMode Mode => Binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : Binding.Mode;

        object Source
        {
            get
            {
                if (Binding.Source != null) return Binding.Source;
                if (_property == BindableObject.BindingContextProperty)
                    return (_target as Element)?.Parent?.BindingContext;
                return _target.BindingContext;
            }
        }

        public void Unapply() { _active = false; Unsubscribe(); }

        void Unsubscribe()
        {
            foreach (var s in _subs) if (s != null) s.PropertyChanged -= OnSourceChanged;
            _subs.Clear();
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_active) return;
            var parts = Binding.SplitPath(Binding.Path);
            int i = _subs.IndexOf(sender as INotifyPropertyChanged);
            if (i < 0 || i >= parts.Length) return;
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == parts[i] || e.PropertyName == "Item[]")
            {
                if (Mode == BindingMode.OneTime) return;
                if (UiThread.IsInstalled && !UiThread.IsUiThread) UiThread.Post(Apply); else Apply();
            }
        }

        public void Apply()
        {
            _active = true;
            Unsubscribe();
            _leaf = null; _leafProp = null;
            var src = Source;
            var parts = Binding.SplitPath(Binding.Path);
            object cur = src; bool ok = src != null || parts.Length == 0;
            for (int i = 0; i < parts.Length && ok; i++)
            {
                if (cur == null) { ok = false; break; }
                if (cur is INotifyPropertyChanged npc && Mode != BindingMode.OneTime) { npc.PropertyChanged += OnSourceChanged; _subs.Add(npc); }
                else _subs.Add(null);
                var p = Binding.FindProperty(cur.GetType(), parts[i]);
                if (p == null) { ok = false; break; }
                if (i == parts.Length - 1) { _leaf = cur; _leafProp = p; }
                cur = p.GetValue(cur);
            }
            var mode = Mode;
            if (mode == BindingMode.OneWayToSource) { PushToSource(); return; }
            object value;
            if (!ok || (src == null && parts.Length == 0 && Binding.Source == null && _target.BindingContext == null))
                value = Binding.FallbackValue ?? _property.DefaultValue;
            else value = cur;
            if (ok && value == null && Binding.TargetNullValue != null) value = Binding.TargetNullValue;
            else if (ok && (value != null || Binding.Converter != null))
            {
                if (Binding.Converter != null) value = Binding.Converter.Convert(value, _property.ReturnType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
                if (!string.IsNullOrEmpty(Binding.StringFormat)) value = string.Format(CultureInfo.CurrentCulture, Binding.StringFormat, value);
            }
            _applying = true;
            try { _target.SetValueFromBinding(_property, value); }
            finally { _applying = false; }
        }

        public void PushToSource()
        {
            if (_applying || !_active) return;
            var mode = Mode;
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource) return;
            if (_leaf == null || _leafProp == null || !_leafProp.CanWrite) return;
            var value = _target.GetValue(_property);
            if (Binding.Converter != null) value = Binding.Converter.ConvertBack(value, _leafProp.PropertyType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (!TypeConversion.TryConvert(value, _leafProp.PropertyType, out var v)) return;
            var old = _leafProp.GetValue(_leaf);
            if (Equals(old, v)) return;
            _leafProp.SetValue(_leaf, v);
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));

        public static void SetAppThemeColor(this BindableObject self, BindableProperty targetProperty, Color light, Color dark)
            => self.SetBinding(targetProperty, new AppThemeBinding { Light = light, Dark = dark });
    }

    internal static class TypeConversion
    {
        public static object Convert(object value, Type t) => TryConvert(value, t, out var v) ? v : throw new InvalidCastException($"Cannot convert {value} to {t}");

        public static bool TryConvert(object value, Type t, out object result)
        {
            result = value;
            if (t == typeof(object)) return true;
            var u = Nullable.GetUnderlyingType(t);
            if (value == null) { result = t.IsValueType && u == null ? Activator.CreateInstance(t) : null; return true; }
            if (t.IsInstanceOfType(value)) return true;
            if (u != null) t = u;
            try
            {
                if (t == typeof(string)) { result = value is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : value.ToString(); return true; }
                if (value is string s)
                {
                    var x = Xaml.XamlConverters.TryFromString(s, t, null, out var ok);
                    if (ok) { result = x; return true; }
                }
                if (t.IsEnum && (value is int || value is long)) { result = Enum.ToObject(t, value); return true; }
                var imp = FindImplicit(value.GetType(), t);
                if (imp != null) { result = imp.Invoke(null, new[] { value }); return true; }
                if (value is IConvertible && (t.IsPrimitive || t == typeof(decimal) || t == typeof(DateTime)))
                {
                    result = System.Convert.ChangeType(value, t, CultureInfo.CurrentCulture); return true;
                }
            }
            catch (Exception) { }
            result = null;
            return false;
        }

        static MethodInfo FindImplicit(Type from, Type to)
        {
            foreach (var m in to.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static)))
                if (m.Name == "op_Implicit" && to.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType.IsAssignableFrom(from)) return m;
            return null;
        }
    }
}
