using System.Windows.Interactivity;
using System.Windows;
using System.Collections.Generic;
using TriggerBase = System.Windows.Interactivity.TriggerBase;

namespace ValviRel.Interactivity
{
    /// <summary>
    /// Attached "Triggers" property that lets a style supply interaction triggers, which are moved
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
                // Each trigger is taken out of the style's collection before being added, so it is
                // attached to only one collection at a time; the collection is left empty
                // afterwards.
                List<TriggerBase> triggersToTransfer = new List<TriggerBase>();
                while (newCollection.Count > 0)
                {
                    triggersToTransfer.Add(newCollection[0]);
                    newCollection.RemoveAt(0);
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
