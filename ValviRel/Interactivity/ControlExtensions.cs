using System.Windows.Interactivity;
using System.Windows;
using System.Collections.Generic;
using TriggerBase = System.Windows.Interactivity.TriggerBase;
using TriggerAction = System.Windows.Interactivity.TriggerAction;

namespace ValviRel.Interactivity
{
    /// <summary>
    /// Attached "Triggers" property that lets a style supply interaction triggers, which are copied
    /// onto the element's Interaction.Triggers when the value is set.
    /// </summary>
    public class ControlExtensions
    {
        public static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("Triggers", typeof(StyleTriggerCollection), typeof(ControlExtensions), new UIPropertyMetadata(null, OnTriggersChanged));

        public static StyleTriggerCollection GetTriggers(DependencyObject obj)
        {
            return (StyleTriggerCollection)obj.GetValue(TriggersProperty);
        }

        public static void SetTriggers(DependencyObject obj, StyleTriggerCollection value)
        {
            obj.SetValue(TriggersProperty, value);
        }

        private static void OnTriggersChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newCollection = e.NewValue as StyleTriggerCollection;
            if (newCollection != null)
            {
                // Each element gets its own copy of every trigger and its actions, so the style's
                // collection stays whole for the next element that uses the style.
                List<TriggerBase> triggersToTransfer = new List<TriggerBase>();
                foreach (var trigger in newCollection)
                {
                    var copy = (TriggerBase)trigger.Clone();
                    foreach (var action in trigger.Actions)
                        copy.Actions.Add((TriggerAction)action.Clone());
                    triggersToTransfer.Add(copy);
                }
                var interactionTriggers = Interaction.GetTriggers(d);
                foreach (var trigger in triggersToTransfer)
                    interactionTriggers.Add(trigger);
            }
        }
    }


    /// <summary>
    /// Collection type used so a style setter can hold a list of triggers for the Triggers
    /// property.
    /// </summary>
    public class StyleTriggerCollection : System.Collections.ObjectModel.Collection<TriggerBase>
    {
        
    }
}
