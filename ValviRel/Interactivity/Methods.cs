/*
 * Turns method names into WPF commands and trigger actions, calling the methods by reflection.
 * MethodToCommandExtension is set on a dependency property of an ICommandSource element and
 * creates a MethodCommand for that element. On Execute, the command reads the element's attached
 * MethodToCommand.Target and Parameter and calls the named method through
 * EventToMethod.InvokeMethod. CanExecute calls the optional second method in the same way.
 * Changing either attached property raises the static ParameterChanged event, and the extension's
 * handler for it makes that element's command raise CanExecuteChanged. EventToMethod also works as
 * a trigger action that calls a method on its own Target when its trigger fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Reflection;
using System.Runtime.CompilerServices;
namespace ValviRel.Interactivity{
    public class MethodToCommandExtension : MarkupExtension{
        /// <summary>
        /// The static constructor runs before the type is first used, so the handler is hooked
        /// once, before any command is created, and stays hooked for the life of the process.
        /// </summary>
        static MethodToCommandExtension(){
            MethodToCommand.ParameterChanged += MethodToCommand_ParameterChanged;
        }

         /// <summary>
         /// Runs for every element whose Parameter or Target attached property changes. Elements
         /// with no command in the table are ignored. Otherwise the command raises
         /// CanExecuteChanged so its command source asks CanExecute again.
         /// </summary>
         private static void MethodToCommand_ParameterChanged(DependencyObject element, DependencyPropertyChangedEventArgs e){
             MethodCommand command;
             if(_dictionary.TryGetValue(element, out command))
             {
                 command.UpdateExecuteChanged();
             }
        }
         /// <summary>
         /// Keyed weakly by the element that received the command, so a closed view is not kept
         /// alive; Add throws if the same element is given a second command through this extension.
         /// </summary>
         public static ConditionalWeakTable<DependencyObject, MethodCommand> _dictionary = new ConditionalWeakTable<DependencyObject, MethodCommand>();
         
        public string ElementName
        {
            get;
            set;
        }

        public string Execute
        {
            get;
            set;
        }

        public string CanExecute
        {
            get;
            set;
        }

        public PropertyPath Path
        {
            get;
            set;
        }


        /// <summary>
        /// Builds a new command for the target element, records it in the weak table and returns it
        /// as the property's value.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget provider = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            // Without an IProvideValueTarget the element receiving the command cannot be known, so
            // the extension throws.
            if (provider == null)
            {
                throw new InvalidOperationException();
            }
            DependencyObject targetObject = provider.TargetObject as DependencyObject;
            DependencyProperty targetProperty = provider.TargetProperty as DependencyProperty;
            // Only a dependency property on a DependencyObject is accepted; any other target
            // throws.
            if(targetObject==null || targetProperty==null)
            {
                throw new InvalidOperationException();                                
            }
            // The method names are copied at this moment, so later changes to Execute or
            // CanExecute on the extension do not reach the command. The constructor throws unless
            // the element is an ICommandSource.
            MethodCommand command= new MethodCommand(targetObject, this.Execute, this.CanExecute);

            // Registering before returning lets a later Parameter or Target change find this
            // command.
            _dictionary.Add(targetObject, command);
            return command;
        }
        
    }
    /// <summary>
    /// Command bound to one element: it looks up the target object and argument from that element's
    /// attached properties on every call, not when it is created.
    /// </summary>
    public class MethodCommand : ICommand
    {
        /// <summary>
        /// Backing delegate for CanExecuteChanged, updated without a lock by the accessors below.
        /// </summary>
        private EventHandler canExecuteChanged;
        private DependencyObject _bindingTarget;
        
        private string _methodName;
        private string _canExecuteMethodName;
        public MethodCommand(DependencyObject bindingTarget, string executeMethod, string canExecuteMethod)
        {
            if(!(bindingTarget is ICommandSource))
            {
                throw new InvalidOperationException("binding target must be a ICommandSource");
            }
            _bindingTarget = bindingTarget;
            _methodName = executeMethod;
            _canExecuteMethodName = canExecuteMethod;
        }
        /// <summary>
        /// Raises CanExecuteChanged to every current subscriber, with this command as the sender
        /// and empty EventArgs.
        /// </summary>
        public void UpdateExecuteChanged()
        { 
            if(this.canExecuteChanged != null)
            {
                this.canExecuteChanged(this, new EventArgs());
            }
        }
        #region ICommand メンバー

        public event EventHandler CanExecuteChanged
        {

            // Compare-exchange loop: read the delegate, combine it with the new handler, and store
            // the result only if the field still holds what was read. If another thread added a
            // handler in between, the swap fails and the loop retries on the newer delegate, so
            // neither handler is lost.
            add
            {
                EventHandler current = this.canExecuteChanged;
                EventHandler expected;
                do
                {
                    expected = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(
                        ref this.canExecuteChanged, combined, expected);
                } while (current != expected);
            }
            // Removal retries in the same way. Removing a handler that was never added leaves the
            // delegate unchanged, so the first swap succeeds and the loop ends.
            remove
            {
                EventHandler current = this.canExecuteChanged;
                EventHandler expected;
                do
                {
                    expected = current;
                    EventHandler removed = (EventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(
                        ref this.canExecuteChanged, removed, expected);
                } while (current != expected);
            }
        }

        /// <summary>
        /// The parameter passed through ICommand is ignored; the argument comes from the attached
        /// Parameter. A null Target makes getMethodFromObject throw. A method that is not found is
        /// skipped silently.
        /// </summary>
        public void Execute(object parameter)
        {
            object target = _bindingTarget.GetValue(MethodToCommand.TargetProperty);
            object argument = _bindingTarget.GetValue(MethodToCommand.ParameterProperty);
            
            EventToMethod.InvokeMethod(target, _methodName, argument);
        }

        /// <summary>
        /// With no CanExecute method name, the command is always enabled. A result that is not a
        /// bool also counts as enabled: this includes null, returned for a void method or a method
        /// that was not found.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if(!string.IsNullOrEmpty(_canExecuteMethodName))
            {
                object target = _bindingTarget.GetValue(MethodToCommand.TargetProperty);
                object argument = _bindingTarget.GetValue(MethodToCommand.ParameterProperty);
        
                // A null Target, e.g. before its binding resolves, disables the command.
                if(target == null)
                {
                    return false;
                }
                object result = EventToMethod.InvokeMethod(target, _canExecuteMethodName,argument);
                if(result is bool)
                {
                    return (bool)result;
                }
            }
            return true;
        }

        #endregion
    }
    /// <summary>
    /// Holds the attached Target and Parameter properties that MethodCommand reads from its
    /// element. Changes to either property are reported through ParameterChanged.
    /// </summary>
    public class MethodToCommand
    {

        /// <summary>
        /// Static event, so every handler sees Parameter and Target changes on every element.
        /// </summary>
        public static event Action<DependencyObject, DependencyPropertyChangedEventArgs> ParameterChanged;

        #region Parameter dependency property
        /// <summary>
        /// The change callback forwards every Parameter change, on any element, to
        /// ParameterChanged.
        /// </summary>
        public static readonly DependencyProperty ParameterProperty =
            DependencyProperty.RegisterAttached("Parameter", typeof(object), typeof(MethodToCommand),
                 new UIPropertyMetadata(null, (s, e) =>
                 {
                     if(ParameterChanged!=null)
                     {
                         ParameterChanged(s, e);
                     }
                 }));
        public static object GetParameter(DependencyObject obj)
        {
            return obj.GetValue(ParameterProperty);
        }

        public static void SetParameter(DependencyObject obj, object value)
        {
            obj.SetValue(ParameterProperty, value);
        }
        #endregion

        #region Target dependency property
        /// <summary >
        /// This value specifies the target to which we will dispatch the ICommand.
        /// <example >
        /// This example shows how to set your target in xaml.
        /// <code >
        /// commands:MethodToCommand.Target="{Binding Source={StaticResource device}}>
        /// </code >
        /// </example >
        /// </summary >
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached("Target", typeof(object), typeof(MethodToCommand),
                 new UIPropertyMetadata(null, (s, e) =>
                 {
                     // A command disabled while Target was null asks CanExecute again.
                     if(ParameterChanged!=null)
                     {
                         ParameterChanged(s, e);
                     }
                 }));
        public static object GetTarget(DependencyObject obj)
        {
            return obj.GetValue(TargetProperty);
        }

        public static void SetTarget(DependencyObject obj, object value)
        {
            obj.SetValue(TargetProperty, value);
        }
        #endregion
    }
    /// <summary>
    /// Trigger action that, when its trigger fires, calls MethodName on Target and passes Parameter
    /// if one is set.
    /// </summary>
    public class EventToMethod : TriggerAction<FrameworkElement>
    {
        #region Target
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target",
            typeof(Object),
            typeof(EventToMethod),
            new UIPropertyMetadata(null));
        /// <summary >
        /// This value specifies where the action should be called.
        /// </summary >
        public object Target
        {
            get { return GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }
        #endregion

        #region MethodName
        public static readonly DependencyProperty MethodNameProperty =
            DependencyProperty.Register("MethodName", typeof(string), typeof(EventToMethod),
             new UIPropertyMetadata(""));
        /// <summary >
        /// This value specifies the name of the method to call. It takes no arguments, or one argument when a parameter is given.
        /// </summary >
        public string MethodName
        {
            get { return (string)GetValue(MethodNameProperty); }
            set { SetValue(MethodNameProperty, value); }
        }
        #endregion

        #region Parameter
        public static readonly DependencyProperty ParameterProperty =
            DependencyProperty.Register("Parameter",
            typeof(Object),
            typeof(EventToMethod),
            new UIPropertyMetadata(null));
        /// <summary >
        /// Additional arguments to pass to the specified function.
        /// This parameter is supported only if the method has one argument.
        /// </summary >
        public object Parameter
        {
            get { return GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }
        #endregion
        /// <summary>
        /// Lets code run the action directly. It behaves the same as when the trigger fires,
        /// because the trigger's parameter is not used.
        /// </summary>
        public void Invoke()
        {
            Invoke(null);
        }
        protected override void Invoke(object parameter)
        {
            // This guard stops getMethodFromObject from throwing here; if Target or MethodName is
            // missing, firing the trigger does nothing.
            if (Target != null && !string.IsNullOrEmpty(MethodName))
            {
                InvokeMethod(Target, MethodName, Parameter);
            }
        }
        /// <summary>
        /// Returns what the found method returns, or null when the method is void or no matching
        /// method exists.
        /// </summary>
        public static object InvokeMethod(object target, string methodName, object parameter)
        {
            var found = getMethodFromObject(target, methodName, parameter);
            if(found!=null && found.Item1!=null)
            {
                return found.Item1.Invoke(target, found.Item2);
            }
            return null;
        }
        /// <summary>
        /// Finds a public instance or static method by name. A null parameter selects the overload
        /// with no arguments. Any other parameter selects a one-argument overload that the default
        /// binder matches to the parameter's runtime type. For example, Parameter = 3 gives types
        /// {Int32}, so Save(int) is found and args is {3}. While the parameter is null, a method
        /// that needs one argument is never found.
        /// </summary>
        public static Tuple<MethodInfo, object[]> getMethodFromObject(object target, string methodName, object parameter)
        {
            // MethodCommand.CanExecute checks for a null target before calling, but
            // MethodCommand.Execute does not, so Execute can reach this throw.
            if (target == null || string.IsNullOrEmpty(methodName))
            {
                throw new InvalidOperationException();
            }
            MethodInfo method=null;
            object[] args=null;
            if (parameter == null)
            {
                method = target.GetType().GetMethod(methodName, new Type[] { });
                if(method != null)
                {
                    args = new object[] { };
                }
            }
            else
            {
                Type[] types = new Type[] { parameter.GetType() };
                method = target.GetType().GetMethod(methodName, types);
                if(method != null)
                {
                    args = new object[] { parameter };
                }
            }
                        
            // When no method is found, both items are null, and InvokeMethod treats that as
            // nothing to call.
            return Tuple.Create(method, args);
        }
    }
}
