// Stand-in for Xamarin.Forms: element tree, name scopes, visual elements, resources, styles, triggers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public abstract class Element : BindableObject
    {
        Element _parent;
        readonly List<Element> _children = new List<Element>();
        public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element));
        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }
        public string StyleId { get; set; }

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                _parent?._children.Remove(this);
                _parent = value;
                if (value != null && !value._children.Contains(this)) value._children.Add(this);
                SetInheritedBindingContext(this, value?.BindingContext);
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        public IReadOnlyList<Element> LogicalChildren => _children.Where(c => c is VisualElement || c is Cell).ToList();

        internal void Adopt(Element child) { if (child != null) child.Parent = this; }
        internal void Release(Element child) { if (child != null && child._parent == this) child.Parent = null; }

        protected virtual void OnParentSet() { }

        protected override void OnBindingContextChanged()
        {
            foreach (var c in _children.ToList()) SetInheritedBindingContext(c, BindingContext);
            base.OnBindingContextChanged();
        }

        internal INameScope GetNameScope()
        {
            for (Element e = this; e != null; e = e._parent)
            {
                var ns = NameScope.GetNameScope(e);
                if (ns != null) return ns;
            }
            return null;
        }

        public object FindByName(string name) => GetNameScope()?.FindByName(name);
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => element.FindByName(name) is T t ? t : default;
    }

    public class ElementCollection<T> : ObservableCollection<T>
    {
        readonly Element _owner;
        public ElementCollection(Element owner) { _owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); _owner.Adopt(item as Element); }
        protected override void RemoveItem(int index) { var it = this[index]; base.RemoveItem(index); _owner.Release(it as Element); }
        protected override void SetItem(int index, T item) { var it = this[index]; base.SetItem(index, item); _owner.Release(it as Element); _owner.Adopt(item as Element); }
        protected override void ClearItems() { var all = this.ToList(); base.ClearItems(); foreach (var it in all) _owner.Release(it as Element); }
    }

    public abstract class NavigableElement : Element
    {
        NavigationProxy _nav;
        public INavigation Navigation => _nav ??= new NavigationProxy(this);
    }

    public class VisualElement : NavigableElement
    {
        ResourceDictionary _resources;
        IList<TriggerBase> _triggers;
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty VisualProperty = BindableProperty.Create(nameof(Visual), typeof(IVisual), typeof(VisualElement), VisualMarker.MatchParent);
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty) && IsEnabledCore; set => SetValue(IsEnabledProperty, value); }
        protected virtual bool IsEnabledCore => true;
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public IVisual Visual { get => (IVisual)GetValue(VisualProperty); set => SetValue(VisualProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        public ResourceDictionary Resources { get => _resources ??= new ResourceDictionary(); set => _resources = value; }
        internal bool HasResources => _resources != null;
        public IList<TriggerBase> Triggers => _triggers ??= new AttachList<TriggerBase>(this, (t, o) => t.AttachTo(o), (t, o) => t.DetachFrom(o));

        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// Only IsFocused is set here. This stub has no Focused event, whereas Xamarin.Forms raises
        /// Focused when an element gains focus.
        /// </summary>
        public void SendFocused() { SetValue(IsFocusedProperty, true); }
        public void SendUnfocused() { SetValue(IsFocusedProperty, false); Unfocused?.Invoke(this, new FocusEventArgs()); }
    }

    internal sealed class AttachList<T> : Collection<T>
    {
        readonly BindableObject _owner; readonly Action<T, BindableObject> _on, _off;
        public AttachList(BindableObject owner, Action<T, BindableObject> on, Action<T, BindableObject> off) { _owner = owner; _on = on; _off = off; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); _on(item, _owner); }
        protected override void RemoveItem(int index) { var it = this[index]; base.RemoveItem(index); _off(it, _owner); }
        protected override void ClearItems() { foreach (var it in this.ToList()) _off(it, _owner); base.ClearItems(); }
    }

    public class View : VisualElement
    {
        ElementCollection<IGestureRecognizer> _gestures;
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => _gestures ??= new ElementCollection<IGestureRecognizer>(this);
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        IList<T> _children;
        public IList<T> Children => _children ??= CreateChildren();
        internal virtual IList<T> CreateChildren() => new ElementCollection<T>(this);
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView),
            propertyChanged: (b, o, n) => { var p = (Element)b; p.Release(o as Element); p.Adopt(n as Element); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public sealed class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public void Add(string key, object value) => _inner.Add(key, value);
        /// <summary>
        /// In this stub, a second implicit style for the same target type silently replaces the
        /// first. Xamarin.Forms adds it under the type's full name through Add, which throws
        /// ArgumentException when that key is already present.
        /// </summary>
        public void Add(Style style) => _inner[style.TargetType.FullName] = style;
        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public bool Remove(string key) => _inner.Remove(key);
        public void Clear() => _inner.Clear();
        public int Count => _inner.Count;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;

        public bool TryGetValue(string key, out object value)
        {
            if (_inner.TryGetValue(key, out value)) return true;
            foreach (var m in MergedDictionaries.Reverse())
                if (m.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public object this[string index]
        {
            get => TryGetValue(index, out var v) ? v : throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            set => _inner[index] = value;
        }

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => _inner.Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => _inner.Remove(item.Key);
        bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public Style BasedOn { get; set; }

        internal void Apply(BindableObject target, bool onlyUnset)
        {
            BasedOn?.Apply(target, onlyUnset);
            var set = onlyUnset ? new HashSet<BindableProperty>(target.SetProperties) : null;
            foreach (var s in Setters) if (s.Property != null && (set == null || !set.Contains(s.Property))) s.Apply(target);
        }
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }
        internal void Apply(BindableObject target)
        {
            if (TargetName != null && target is Element e) target = e.FindByName(TargetName) as BindableObject ?? target;
            if (Value is BindingBase b) target.SetBinding(Property, b); else target.SetValue(Property, Value);
        }
    }

    public abstract class TriggerBase : BindableObject
    {
        internal TriggerBase(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        internal virtual void AttachTo(BindableObject bindable) { }
        internal virtual void DetachFrom(BindableObject bindable) { }
    }

    [ContentProperty("Actions")]
    public sealed class EventTrigger : TriggerBase
    {
        readonly Dictionary<BindableObject, (EventInfo, Delegate)> _hooks = new Dictionary<BindableObject, (EventInfo, Delegate)>();
        public EventTrigger() : base(typeof(BindableObject)) { }
        public IList<TriggerAction> Actions { get; } = new List<TriggerAction>();
        public string Event { get; set; }

        internal override void AttachTo(BindableObject bindable)
        {
            var ev = bindable.GetType().GetEvent(Event) ?? throw new InvalidOperationException("No event named " + Event + " on type " + bindable.GetType().Name);
            var m = typeof(EventTrigger).GetMethod(nameof(OnEventTriggered), BindingFlags.NonPublic | BindingFlags.Instance);
            var d = Delegate.CreateDelegate(ev.EventHandlerType, this, m);
            ev.AddEventHandler(bindable, d);
            _hooks[bindable] = (ev, d);
        }

        internal override void DetachFrom(BindableObject bindable)
        {
            if (_hooks.Remove(bindable, out var h)) h.Item1.RemoveEventHandler(bindable, h.Item2);
        }

        void OnEventTriggered(object sender, EventArgs e)
        {
            foreach (var a in Actions) a.DoInvoke(sender);
        }
    }

    public abstract class TriggerAction
    {
        protected TriggerAction(Type associatedType) { AssociatedType = associatedType; }
        protected Type AssociatedType { get; }
        protected abstract void Invoke(object sender);
        internal void DoInvoke(object sender) => Invoke(sender);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : BindableObject
    {
        protected TriggerAction() : base(typeof(T)) { }
        protected override void Invoke(object sender) => Invoke((T)sender);
        protected abstract void Invoke(T sender);
    }

    /// <summary>
    /// Only the attached property exists in this stub. There is no GoToState, so groups, states and
    /// their setters are stored but never applied. Xamarin.Forms applies a state's setters when
    /// VisualStateManager.GoToState is called.
    /// </summary>
    public static class VisualStateManager
    {
        public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.CreateAttached("VisualStateGroups", typeof(VisualStateGroupList), typeof(VisualElement),
            defaultValueCreator: b => new VisualStateGroupList());
    }

    public sealed class VisualStateGroupList : Collection<VisualStateGroup> { }

    [ContentProperty("States")]
    public sealed class VisualStateGroup
    {
        public string Name { get; set; }
        public Type TargetType { get; set; }
        public IList<VisualState> States { get; } = new List<VisualState>();
    }

    [ContentProperty("Setters")]
    public sealed class VisualState
    {
        public string Name { get; set; }
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
    }

    public class NameScope : INameScope
    {
        readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope));
        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) { if (bindable.GetValue(NameScopeProperty) == null) bindable.SetValue(NameScopeProperty, value); }
        public object FindByName(string name) => _names.TryGetValue(name, out var o) ? o : null;
        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope", nameof(name));
            _names[name] = scopedElement;
        }
    }
}
