using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.IsolatedStorage;
using System.IO;

namespace Renverio.FlickrWall
{
    /// <summary>
    /// Provides static methods for storing and retrieving
    /// objects to a file in the current users application
    /// IsolatedStorage scope.
    /// </summary>
    public sealed class UserSettings
    {
        /// <summary>
        /// The store is per user, roaming, and keyed by this assembly and domain. Changing any flag
        /// opens a different store, so files saved earlier are not found.
        /// </summary>
        const IsolatedStorageScope scope =
            IsolatedStorageScope.User |
            IsolatedStorageScope.Domain |
            IsolatedStorageScope.Assembly |
            IsolatedStorageScope.Roaming;

        private UserSettings()
        {
        }
        /// <summary>
        /// Restores an object from the specified stream.
        /// </summary>
        /// <returns>An instance of the Type that was Serialized.</returns>
        public static object RestoreObject(string fileName)
        {
            // Returns null for a missing file and for any read or deserialization error, so
            // callers cannot tell these cases apart.
            Stream stream = null;
            try
            {
                stream = GetStreamForRead(fileName);
                if (stream == null)
                {
                    return null;
                }
                var bf = new BinaryFormatter();
                return bf.Deserialize(stream);
            }
            catch
            {
                return null;
            }
            finally
            {
                // The stream is closed in finally so it is released on every path, including a
                // deserialization error.
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }
        /// <summary>
        /// Stores an object to the specified stream.
        /// </summary>
        public static void StoreObject(string fileName, object obj)
        {
            // Storing null removes the file instead of writing an empty one.
            if (obj == null)
            {
                DeleteFile(fileName);
                return;
            }
            Stream stream = null;
            // Any exception while opening or serializing is ignored, and the caller gets no result
            // either way.
            try
            {
                stream = GetStreamForWrite(fileName);
                if (stream == null)
                {
                    return;
                }
                var bf = new BinaryFormatter();
                bf.Serialize(stream, obj);
            }
            catch
            {
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Gets a stream for writting to the previously saved object in the 
        /// application's IsolatedStorage.
        /// </summary>
        /// <param name="fileName">Name of file to write to</param>
        /// <returns>An open Stream</returns>
        public static Stream GetStreamForWrite(string fileName)
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetStore(scope, null, null);
            // FileMode.Create replaces any existing file with the same name.
            return new IsolatedStorageFileStream(fileName, FileMode.Create, isoStore);
        }

        #region Methods

        /// <summary>
        /// Gets the IsolatedStorage scope with the correct
        /// permission level.
        /// </summary>
        /// <returns>An IsolatedStorage object.</returns>
        private static IsolatedStorageFile GetIsolatedStore()
        {
            return IsolatedStorageFile.GetStore(scope, null, null);
        }


        /// <summary>
        /// Gets a stream for reading from the previously saved object in the 
        /// application's IsolatedStorage.
        /// </summary>
        /// <param name="fileName">Name of file to read from</param>
        /// <returns>An open Stream or null if file does not exist</returns>
        public static Stream GetStreamForRead(string fileName)
        {
            IsolatedStorageFile isoStore = GetIsolatedStore();
            // Listing files with the exact name serves as an existence check. A missing file
            // returns null rather than being created by OpenOrCreate.
            if (isoStore.GetFileNames(fileName).Length == 0)
            {
                return null;
            }
            return new IsolatedStorageFileStream(fileName, FileMode.OpenOrCreate, isoStore);
        }

        /// <summary>
        /// Deletes a user settings file from storage
        /// </summary>
        /// <param name="fileName">Name of the file to delete</param>
        public static void DeleteFile(string fileName)
        {
            IsolatedStorageFile isoStore = GetIsolatedStore();
            // The same existence check makes deleting a missing file a no-op.
            if (isoStore.GetFileNames(fileName).Length != 0)
            {
                isoStore.DeleteFile(fileName);
            }
        }
        #endregion
    }
}
