/*
 * Represents a broadcast programme for data binding, with its times, channel, description, genre
 * and selection state. Two programmes are equal when title, channel, start and end agree, so
 * separately parsed copies of one airing compare equal. Reload copies the remaining fields from
 * such a copy.
 */
using System;
using ValviRel.Contracts.Models;

namespace ValviRel.ViewModels
{
    public class Program : ViewModelBase, IProgram
    {
        private bool _isSelected = false;
        public string Id { get; internal set; }
        public string Title { get; internal set; }
        /// <summary>
        /// These setters raise no notification, which is why Reload raises one by hand for each
        /// field it changes.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public IChannel Channel { get; set; }

        /// <summary>
        /// The date part of StartTime, at midnight.
        /// </summary>
        public DateTime StartDate
        {
            get { return StartTime.Date; }
        }

        /// <summary>
        /// For 23:30 to 00:30 on the next day this gives one hour; it is negative if EndTime is
        /// earlier.
        /// </summary>
        public TimeSpan TimeSpan
        {
            get { return EndTime - StartTime; }
        }

        public string Description { get; set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Takes over what a fresh parse of the same programme carries, apart from the title and
        /// channel it was matched on; IsSelected stays, as it is the view's state.
        /// </summary>
        public void Reload(Program program)
        {
            if (Id != program.Id)
            {
                Id = program.Id;
                RaisePropertyChanged("Id");
            }
            if (StartTime != program.StartTime)
            {
                StartTime = program.StartTime;
                RaisePropertyChanged("StartTime");
            }
            if (EndTime != program.EndTime)
            {
                EndTime = program.EndTime;
                RaisePropertyChanged("EndTime");
            }
            if (Description != program.Description)
            {
                Description = program.Description;
                RaisePropertyChanged("Description");
            }
            if (IsFormer != program.IsFormer)
            {
                IsFormer = program.IsFormer;
                RaisePropertyChanged("IsFormer");
            }
            if (Genre != program.Genre)
            {
                Genre = program.Genre;
                RaisePropertyChanged("Genre");
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is Program)
            {
                Program p = (Program)obj;
                // Channel is compared with ==, which for the IChannel interface type means the
                // same object.
                return p.Title == this.Title && p.Channel == this.Channel && p.StartTime == this.StartTime && p.EndTime == this.EndTime;
            }

            // Objects that are not a Program are handled by the base class Equals.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same four fields that Equals compares; a null Title or Channel throws
            // here.
            return Title.GetHashCode() ^ Channel.GetHashCode() ^ StartTime.GetHashCode() ^ EndTime.GetHashCode();
        }

        public bool IsFormer { get; set; }

        public int Genre { get; set; }
    }
}
