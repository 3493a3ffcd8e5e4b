// System.Windows.Interactivity の代役（stand-in）。どのレジストリからも手に入らないので、ValviRel の
// Interactivity（EventToMethod, ControlExtensions）とビューが使うものだけを持つ:
// Interaction.GetTriggers, TriggerCollection, TriggerBase, EventTrigger, TriggerAction<T>。
// トリガーとアクションは Freezable なので、付けた要素の DataContext でバインドできる。
using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        /// <summary>
        /// XAML が SetTriggers を探さないように、別の名前で登録する。
        /// </summary>
        static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// 要素ごとに一つのコレクションを作って返す。足したトリガーはその要素に付く。
        /// </summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    /// <summary>
    /// 持ち主の要素に、足されたものを付ける。
    /// </summary>
    public class AttachingCollection<T> : FreezableCollection<T> where T : DependencyObject, IAttachedObject
    {
        DependencyObject _owner;

        internal AttachingCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null && _owner != null)
                {
                    foreach (T item in e.NewItems)
                        item.Attach(_owner);
                }
            };
        }

        internal void Attach(DependencyObject owner)
        {
            _owner = owner;
            foreach (var item in this)
                item.Attach(owner);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new AttachingCollection<T>();
        }
    }

    /// <summary>
    /// The library's IAttachedObject also has Detach. Here nothing detaches, so a trigger removed
    /// from its collection keeps its event handler.
    /// </summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
    }

    public class TriggerCollection : AttachingCollection<TriggerBase>
    {
        internal TriggerCollection(DependencyObject owner)
        {
            Attach(owner);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection(null);
        }
    }

    public class TriggerActionCollection : AttachingCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }

    /// <summary>
    /// 付いた要素で何かが起きたら、Actions を順に実行する。
    /// </summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable, IAttachedObject
    {
        static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

        protected TriggerBase()
        {
            // 依存関係プロパティに入れるので、アクションにもこのトリガーの DataContext が届く。
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions
        {
            get { return (TriggerActionCollection)GetValue(ActionsPropertyKey.DependencyProperty); }
        }

        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// The library throws when an object already attached elsewhere is attached again. Here
        /// AssociatedObject is simply overwritten, and OnAttached adds another handler.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            Actions.Attach(dependencyObject);
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }

        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
                action.CallInvoke(parameter);
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// 付いた要素が EventName のイベントを起こしたら、Actions を実行する。
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        /// <summary>
        /// 依存関係プロパティなので、Clone した写しにも入る。
        /// </summary>
        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register("EventName", typeof(string), typeof(EventTrigger), new PropertyMetadata(null));

        /// <summary>
        /// This defaults to null, so a trigger with no EventName fails in OnAttached. The library's
        /// EventTrigger defaults to the Loaded event and re-hooks when EventName changes, which
        /// this setter does not do.
        /// </summary>
        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        protected override void OnAttached()
        {
            var eventInfo = AssociatedObject.GetType().GetEvent(EventName);
            if (eventInfo == null)
                throw new ArgumentException("イベントが見つかりません: " + EventName);
            var handler = typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            eventInfo.AddEventHandler(AssociatedObject, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
        }

        void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }

    public abstract class TriggerAction : Freezable, IAttachedObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
        }

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
