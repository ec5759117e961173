/*
 * An exception with the fixed message "Stage Error" that carries either an array of
 * IRealtimeV5Error values or an inner ApiRequestFailedException.
 */
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents a Stage operation Exception
    /// </summary>
    public class RealtimeV5StageException : Exception, INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set only by the array constructor; after the ApiRequestFailedException constructor it
        /// stays null, so check it before use.
        /// </summary>
        public IRealtimeV5Error[] StageErrors { get; private set; }

        public RealtimeV5StageException(IRealtimeV5Error[] stageErrors) : base("Stage Error")
        {
            StageErrors = stageErrors;
        }

        public RealtimeV5StageException(ApiRequestFailedException ex) : base("Stage Error", ex)
        {
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
