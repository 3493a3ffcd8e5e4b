/*
 * View model for a recording reservation whose identity is its Id. Equals compares Ids and
 * GetHashCode hashes the Id, so TakeDifference's default key matches an existing task to its
 * incoming copy. Reload then takes the copy's values and notifies only what changed.
 */
using System;
using System.Linq;
using ValviRel.Contracts.Models;

namespace ValviRel.ViewModels
{
    public class RecTask : ViewModelBase, IRecTask
    {
        public string Id { get; set; }
        public int Order { get; set; }
        private bool _isRecording;

        /// <summary>
        /// IsRecording reads its StartTime, so reading IsRecording while Program is null throws
        /// NullReferenceException.
        /// </summary>
        public IProgram Program {
            get;
            internal set;
        }

        public IDevice Device { get; set; }
        
            // まぁ基本は Program.StartTime だけどさ
        public bool IsRecording
        {
            get
            {
                // Counts a program as recording up to five seconds before its start; the result is
                // cached in _isRecording so Reload can tell whether the value changed.
                _isRecording = Program.StartTime <= DateTime.Now.AddSeconds(5);
                return _isRecording;
            }
        }

        public bool IsEnabled { get; set; }
        public bool IsDuplicated { get; set; }
        public bool IsFollowMode { get; set; }

        /// <summary>
        /// wasRecording is the value cached by the last read of IsRecording. Reading it again
        /// recomputes with the current Program, before the new one is assigned, so a task that has
        /// crossed its start time raises IsRecording. Program is notified on every call, but
        /// Device, Order, IsEnabled and IsDuplicated only when they differ.
        /// </summary>
        public void Reload(RecTask recTask)
        {
            bool wasRecording = _isRecording;
            if(wasRecording != IsRecording)
            {
                RaisePropertyChanged("IsRecording");
            }
            Program = recTask.Program;
            RaisePropertyChanged("Program");
            if (Device != recTask.Device)
            {
                Device = recTask.Device;
                RaisePropertyChanged("Device");
            }
            if (Order != recTask.Order)
            {
                Order = recTask.Order;
                RaisePropertyChanged("Order");
                
            }
            if(IsEnabled != recTask.IsEnabled)
            {
                IsEnabled = recTask.IsEnabled;
                RaisePropertyChanged("IsEnabled");
                
            }
            if(IsDuplicated != recTask.IsDuplicated)
            {
                IsDuplicated = recTask.IsDuplicated;
                RaisePropertyChanged("IsDuplicated");
                
            }
        }
        public override bool Equals(object obj)
        {
            return obj is RecTask && ((RecTask)obj).Id == Id;
        }

        public override int GetHashCode()
        {
            // Without an Id, the hash falls back to object identity.
            return Id == null ? base.GetHashCode() : Id.GetHashCode();
            
        }

        public string Title { get; set; }
        public string SubTitle { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int IdleTime { get; set; }
        public int ReadyTime { get; set; }
        public int TailTime { get; set; }
        public string ComputerName { get; set; }

        public int Priority { get; set; }
    }
}
