/*
 * Starts asynchronous uploads of a file or a byte array, each through a new Uploader tagged with a
 * photo id and a progress id. Started uploads are kept in a shared list so IsUploading can tell
 * whether any is still active.
 */
using System;
using System.Collections.Generic;

namespace beldaLix
{
    public class UploadManager
    {
        public List<Uploader> Uploaders = new List<Uploader>();

        public UploadManager()
        {
        }

        /// <summary>
        /// The URL is built by App.GetApiUrl. If creating the Uri or starting the upload throws,
        /// the result is false and the uploader is not kept. True only means the upload was
        /// started.
        /// </summary>
        public bool UploadFile(string path, string Url, string PhotoID, string ProgressID)
        {
            bool b = true;
            lock (Uploaders)
            {
                Uploader u = new Uploader();
                u.PhotoID = PhotoID;
                u.ProgressID = ProgressID;
                try
                {
                    u.wc.UploadFileAsync(new Uri(App.GetApiUrl(Url)), path);
                    Uploaders.Add(u);
                }
                catch(Exception)
                {
                    b = false;
                }                
            }

            return b;
        }

        public bool UploadData(byte[] Data, string Url, string PhotoID, string ProgressID)
        {
            bool b = true;
            lock (Uploaders)
            {
                Uploader u = new Uploader();
                u.PhotoID = PhotoID;
                u.ProgressID = ProgressID;

                try
                {
                    u.wc.UploadDataAsync(new Uri(App.GetApiUrl(Url)), Data);
                    Uploaders.Add(u);
                }
                catch (Exception)
                {
                    b = false;
                }
            }

            return b;
        }

        public bool IsUploading()
        {
            // Reads the list under the lock that Upload methods take.
            lock (Uploaders)
            {
                foreach(Uploader u in Uploaders)
                {
                    // An uploader counts as busy when it reports an error, isn't completed, or its
                    // two progress percentages differ.
                    if (u.Error || !u.Completed || (u.progress.CurrentPercentage != u.progress.ProgressPercentage))
                        return true;
                }
            }

            return false;
        }
    }
}
