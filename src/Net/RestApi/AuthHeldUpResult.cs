/*
 * A held-up authentication result whose ResultType is always HeldUp and whose Reason raises
 * PropertyChanged when it changes. Two instances are equal when their Reason values match.
 */
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	public class AuthHeldUpResult : IAuthResult, INotifyPropertyChanged, IEquatable<AuthHeldUpResult>
	{
		public AuthResultTypes ResultType
		{
			get { return AuthResultTypes.HeldUp; }
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as AuthHeldUpResult);
		}

		/// <summary>
		/// The hash is taken from Reason alone, the same field Equals compares, so equal instances
		/// hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return Reason.GetHashCode();
		}

		public bool Equals(AuthHeldUpResult other)
		{
			if ((object)other == null)
				return false;

			return Reason == other.Reason;
		}

		private AuthHeldUpReasons reasonValue;
		public AuthHeldUpReasons Reason
		{
			get { return reasonValue; }
			set
			{
				// Setting the current value again raises no event.
				if (value != reasonValue)
				{
					reasonValue = value;
					NotifyPropertyChanged("Reason");
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
