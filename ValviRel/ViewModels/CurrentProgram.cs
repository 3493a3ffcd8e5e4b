/*
 * A Program that also carries the Tuner and the channel id linked to it.
 */
using ValviRel.Contracts.Models;

namespace ValviRel.ViewModels
{
    public class CurrentProgram:Program
    {
        public Tuner Tuner
        {
            get;
            set;
        }
        public string ChannelId
        {
            get;
            set;
        }


    }
}
