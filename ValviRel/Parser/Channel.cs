/*
 * Holds a named channel with observable collections of programs and recording tasks. Reload
 * updates those collections in place from another Channel through SetsHelper.TakeDifference, so
 * views bound to them keep the same collection instances. Equality and hashing use Name alone.
 */
using System;
using ValviRel.ViewModels;
using System.Collections.ObjectModel;

using ValviRel.Contracts.Models;
using ValviRel.Helper;



namespace ValviRel.Parser
{
    public class Channel : ViewModelBase, IChannel
    {
        /// <summary>
        /// Starts at 400. The setter raises PropertyChanged only when the value actually changes.
        /// </summary>
        private double _width = 400;
        public Channel(string name)
        {
            // A name is required because Equals and GetHashCode depend on it.
            if (string.IsNullOrEmpty(name))
                throw new InvalidOperationException();

            this.Programs = new ObservableCollection<IProgram>();
            this.RecTasks = new ObservableCollection<IRecTask>();
            this.Name = name;
        }


        public string Id
        {
            get;
            set;
        }
        public string Type
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public ObservableCollection<IProgram> Programs
        {
            get;
            private set;
        }

        public int Order { get; set; }

        public double Width
        {
            get
            {
                return this._width;
            }
            set
            {
                if (this._width != value)
                {
                    this._width = value;
                    this.RaisePropertyChanged("Width");
                }
            }
        }

        public void Reload(Channel channel)
        {
            if (channel == null)
                throw new ArgumentNullException();

            // Program items are matched by a key: the hash codes of Title, StartTime and EndTime
            // combined with XOR. The update lambda casts both items to Program, so both
            // collections must hold Program instances.
            SetsHelper.TakeDifference(this.Programs, channel.Programs, (p, np) =>
            {
                ((Program)p).Reload((Program)np);
            },(program)=>
            {
                return program.Title.GetHashCode() ^ program.StartTime.GetHashCode() ^ program.EndTime.GetHashCode();
            });

            // No key function is passed for recording tasks, and both items are cast to RecTask.
            SetsHelper.TakeDifference(this.RecTasks,channel.RecTasks,(currentR,newR)=>
            {
                ((RecTask)currentR).Reload((RecTask)newR);
            }, null);
        }

        public ObservableCollection<IRecTask> RecTasks
        {
            get;
            private set;
        }

        /// <summary>
        /// Two Channel objects with the same Name are equal and hash alike, whatever their Id, Type
        /// or contents.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj is Channel)
            {
                return ((Channel)obj).Name == this.Name;
            }
            else
            {
                return base.Equals(obj);
            }
        }

    }
}
