/*
 * Each Uploader owns one UploaderWebClient and, in its constructor, subscribes to that client's
 * progress event and to both completion events, so the caller can start either a file or a data
 * upload through wc. Progress events copy byte counts and percentage into progress. Completion
 * events turn the reply into file and set Completed on success, or set Error on cancellation, a
 * transfer error or an unreadable reply. Both completion paths follow the same steps in the same
 * order.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace beldaLix
{
    /// <summary>
    /// One async upload. Completed, Error and file are set from WebClient callbacks and polled
    /// elsewhere.
    /// </summary>
    public class Uploader
    {
        /// <summary>
        /// XmlSerializer fills these fields from elements of the same name under a root element
        /// named UploadedFile; elements with other names are ignored, and missing ones leave these
        /// defaults.
        /// </summary>
        public class UploadedFile
        {
            public int Size = 0;
            public string Key = "";
            public string Filename = "";
            public string PreviewUrl = "";
        }

        /// <summary>
        /// CurrentPercentage is never written here; callers compare it with ProgressPercentage.
        /// </summary>
        public class TransferProgress
        {
            public long BytesSent = 0;
            public long TotalBytesToSend = 0;
            public long ProgressPercentage = 0;
            public long CurrentPercentage = 0;
        }


        public UploaderWebClient wc;
        public UploadedFile file;
        public bool Completed;
        public bool Error;
        public TransferProgress progress;
        public string ProgressID = "";
        public string PhotoID = "";
        /// <summary>
        /// Updated on every progress or completion event, so a caller can detect a stalled upload
        /// from how long ago it was set.
        /// </summary>
        public DateTime dtTimeout = DateTime.Now;


        public Uploader()
        {
            wc = new UploaderWebClient();
            file = new UploadedFile();
            progress = new TransferProgress();
            wc.UploadProgressChanged += UploadProgressChangedCallback;
            wc.UploadFileCompleted += new UploadFileCompletedEventHandler(UploadFileCompletedCallback);
            wc.UploadDataCompleted += new UploadDataCompletedEventHandler(UploadDataCompletedCallback);
        }

        void UploadFileCompletedCallback(object sender, UploadFileCompletedEventArgs e)
        {
            dtTimeout = DateTime.Now;
            // A null argument returns without setting Completed or Error, so IsUploading keeps
            // reporting this upload as in progress.
            if (e == null)
            {
                return;
            }

            // A cancelled upload counts as a failure, the same as a transfer error.
            if (e.Cancelled)
            {
                Error = true;
                return;
            }

            if (e.Error != null)
            {
                Error = true;
                return;
            }

            try
            {
                // The server reply must be UTF-8 XML matching UploadedFile; anything else sets
                // Error.
                using (TextReader reader = new StringReader(Encoding.UTF8.GetString(e.Result)))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(UploadedFile));
                    file = (UploadedFile)deserializer.Deserialize(reader);
                    // Completed is set only after deserialization succeeds, so a failed parse
                    // leaves it false and sets Error instead.
                    Completed = true;
                }
            }
            catch
            {
                Error = true;
            }          
        }

        void UploadProgressChangedCallback(object sender, UploadProgressChangedEventArgs e)
        {
            // WebClient reports ProgressPercentage as a whole number from 0 to 100, copied here as
            // is.
            progress.BytesSent = e.BytesSent;
            progress.TotalBytesToSend = e.TotalBytesToSend;
            progress.ProgressPercentage = e.ProgressPercentage;
            dtTimeout = DateTime.Now;
        }

        /// <summary>
        /// The data-upload path repeats the file path step for step, because UploadDataAsync raises
        /// a different event with its own argument type.
        /// </summary>
        void UploadDataCompletedCallback(object sender, UploadDataCompletedEventArgs e)
        {
            dtTimeout = DateTime.Now;
            if (e == null)
            {
                return;
            }

            if (e.Cancelled)
            {
                Error = true;
                return;
            }

            if (e.Error != null)
            {
                Error = true;
                return;
            }

            try
            {
                using (TextReader reader = new StringReader(Encoding.UTF8.GetString(e.Result)))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(UploadedFile));
                    file = (UploadedFile)deserializer.Deserialize(reader);
                    Completed = true;
                }
            }
            catch
            {
                Error = true;
            }
        }
    }
}
