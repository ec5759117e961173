/*
 * Holds one part of a multipart form body, its field name, file name, content type and raw bytes,
 * as a plain observable object with no JSON mapping. The constructor sets all four values through
 * the setters. The string properties notify only when the value differs, while Data notifies on
 * every assignment.
 */
namespace Solrarel.Net.RestApi
{
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

#region MultipartFormDataContentData

/// <summary>
/// A container to put all raw form data contents in: the part's name, file name,
/// content type and raw byte data.
/// </summary>
public class MultipartFormDataContentData : INotifyPropertyChanged
{
    #region Constructors

    /// <summary>
    /// No argument is checked, so a null name, file name, content type or data array is stored
    /// exactly as given.
    /// </summary>
    public MultipartFormDataContentData(string name, string fileName, string contentType, byte[] data)
    {
        this.Name = name;
        this.FileName = fileName;
        this.ContentType = contentType;
        this.Data = data;
    }

    #endregion
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region Name

    public string Name
    {
        get => this.nameValue;
        set
        {
            if (!string.Equals(value, this.nameValue))
            {
                this.nameValue = value;
                this.NotifyPropertyChanged("Name");
            }
        }
    }

    private string nameValue;

    #endregion
    #region FileName

    public string FileName
    {
        get => this.fileNameValue;
        set
        {
            if (!string.Equals(value, this.fileNameValue))
            {
                this.fileNameValue = value;
                this.NotifyPropertyChanged("FileName");
            }
        }
    }

    private string fileNameValue;

    #endregion
    #region ContentType

    public string ContentType
    {
        get => this.contentTypeValue;
        set
        {
            if (!string.Equals(value, this.contentTypeValue))
            {
                this.contentTypeValue = value;
                this.NotifyPropertyChanged("ContentType");
            }
        }
    }

    private string contentTypeValue;

    #endregion
    #region Data

    public byte[] Data
    {
        get => this.dataValue;
        set
        {
            // There is no comparison here, so assigning even the same array instance raises
            // PropertyChanged.
            this.dataValue = value;
            this.NotifyPropertyChanged("Data");
        }
    }

    /// <summary>
    /// Holds the caller's array itself, not a copy, so later writes to that array change this
    /// part's bytes.
    /// </summary>
    private byte[] dataValue;

    #endregion
    #region Private helper methods

    private void NotifyPropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}

#endregion
}
