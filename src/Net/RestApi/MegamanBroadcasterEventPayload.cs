/*
 * Holds the data of one event for the REST API as a JSON object and tells listeners when any field
 * changes. Version and issue are required fields, and the service, game name, camera name and
 * exception fields are optional. Each setter stores the value and raises PropertyChanged only when
 * the new string differs from the old one. The static factories check their required arguments,
 * then fill in the fields for one kind of event: a plain event, a service event, a game event or a
 * camera event.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi {
   public class MegamanBroadcasterEventPayload : INotifyPropertyChanged {
      private string versionValue;
      [JsonProperty("version", Required = Required.Always)]
      public string Version {
         get { return this.versionValue; }
         set {
            // String.Equals compares the strings ordinally, and two nulls count as equal, so
            // assigning the same value again raises no event.
            if (!String.Equals(value, this.versionValue)) {
               this.versionValue = value;
               this.NotifyPropertyChanged("Version");
            }
         }
      }

      private string issueValue;
      /// <summary>
      /// Required.Always makes Json.NET reject the object when "issue" is missing or null, the same
      /// as for "version".
      /// </summary>
      [JsonProperty("issue", Required = Required.Always)]
      public string Issue {
         get { return this.issueValue; }
         set {
            if (!String.Equals(value, this.issueValue)) {
               this.issueValue = value;
               this.NotifyPropertyChanged("Issue");
            }
         }
      }

      private string serviceValue;
      /// <summary>
      /// With NullValueHandling.Ignore a null value leaves the key out of the JSON, so an event
      /// that is not about a service carries no "service" key.
      /// </summary>
      [JsonProperty("service", NullValueHandling = NullValueHandling.Ignore)]
      public string Service {
         get { return this.serviceValue; }
         set {
            if (!String.Equals(value, this.serviceValue)) {
               this.serviceValue = value;
               this.NotifyPropertyChanged("Service");
            }
         }
      }

      private string gameNameValue;
      [JsonProperty("game_name", NullValueHandling = NullValueHandling.Ignore)]
      public string GameName {
         get { return this.gameNameValue; }
         set {
            if (!String.Equals(value, this.gameNameValue)) {
               this.gameNameValue = value;
               this.NotifyPropertyChanged("GameName");
            }
         }
      }

      private string cameraNameValue;
      [JsonProperty("camera", NullValueHandling = NullValueHandling.Ignore)]
      public string CameraName {
         get { return this.cameraNameValue; }
         set {
            if (!String.Equals(value, this.cameraNameValue)) {
               this.cameraNameValue = value;
               this.NotifyPropertyChanged("CameraName");
            }
         }
      }

      private string exceptionValue;
      [JsonProperty("exception", NullValueHandling = NullValueHandling.Ignore)]
      public string Exception {
         get { return this.exceptionValue; }
         set {
            if (!String.Equals(value, this.exceptionValue)) {
               this.exceptionValue = value;
               this.NotifyPropertyChanged("Exception");
            }
         }
      }

      public event PropertyChangedEventHandler PropertyChanged;


      /// <summary>
      /// Notify that a property of this object was changed.
      /// </summary>
      /// <param name="propertyName">The name of the changed property.</param>
      protected void NotifyPropertyChanged(string propertyName) {
         // With no subscribers the event field is null and nothing is raised.
         if (this.PropertyChanged != null) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }


      #region 静的メソッド

      /// <summary>
      /// Null and empty strings are both rejected with ArgumentNullException that names the
      /// parameter, so a built payload always has a non-empty version and issue.
      /// </summary>
      public static MegamanBroadcasterEventPayload Event(string version, string issue) {
         if (string.IsNullOrEmpty(version)) {
            throw new ArgumentNullException(nameof(version));
         }
         if (string.IsNullOrEmpty(issue)) {
            throw new ArgumentNullException(nameof(issue));
         }

         return new MegamanBroadcasterEventPayload() {
            Version = version,
            Issue = issue,
         };
      }

      public static MegamanBroadcasterEventPayload ServiceEvent(string version, string issue, string service) {
         // The shared arguments are checked first, so an empty version throws before service is
         // looked at.
         var result = Event(version, issue);

         if (string.IsNullOrEmpty(service)) {
            throw new ArgumentNullException(nameof(service));
         }
         result.Service = service;

         return result;
      }

      public static MegamanBroadcasterEventPayload GameEvent(string version, string issue, string gameName) {
         var result = Event(version, issue);

         if (string.IsNullOrEmpty(gameName)) {
            throw new ArgumentNullException(nameof(gameName));
         }
         result.GameName = gameName;

         return result;
      }

      public static MegamanBroadcasterEventPayload CameraEvent(string version, string issue, string cameraName, string exception) {
         var result = Event(version, issue);

         if (string.IsNullOrEmpty(cameraName)) {
            throw new ArgumentNullException(nameof(cameraName));
         }
         result.CameraName = cameraName;

         // The exception text is optional and is stored even when null, in which case it is left
         // out of the JSON.
         result.Exception = exception;

         return result;
      }
      #endregion
   }
}
