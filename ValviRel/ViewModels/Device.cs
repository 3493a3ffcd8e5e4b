/*
 * Holds a device name set at construction, which ToString returns for display.
 */
using ValviRel.Contracts.Models;

namespace ValviRel.ViewModels
{
    public class Device : IDevice
    {
        public Device(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        override public string ToString()
        {
            return Name;
        }
    }
}
