/*
 * Defines the states a device connection can report, from transfers in progress to failures, and
 * tags each value with a Description attribute.
 */
using System.ComponentModel;


namespace Communication.Service
{
    /// <summary>
    /// Descriptions are resource keys for display text, not the text itself.
    /// </summary>
    public enum ConnectionStatus
    {
        [Description("Dev_Props_State_Uploading")]
        Uploading = 0, 
        /// <summary>
        /// Set while device info is read; Online is restored afterwards even if the read fails.
        /// </summary>
        [Description("Dev_Props_State_Downloading")]
        Downloading = 1, 
        [Description("Dev_Props_State_Idle")]
        Idle = 2, 
        [Description("Dev_Props_State_Online")]
        Online = 3, 
        [Description("Dev_Props_State_Offline")]
        Offline = 4, 
        [Description("Dev_Props_State_Error")]
        Error = 5, 
        [Description("Dev_Props_State_UploadError")]
        UploadError = 6,
        [Description("Dev_Props_State_PortInvalid")]
        PortInvalid = 7
    }
}
