/*
 * Persists string values under string keys in a LiteDB collection named "LocalData", where the key
 * serves as the document Id and each write is stamped with the current UTC time. The methods run
 * synchronously despite their async signatures. Each one tracks any exception and then rethrows
 * it, so storage failures still reach the caller.
 */
using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Models;
using LiteDB;

namespace Access.Mobile.Platform.Implementations
{
    public class StorageService : IStorageService
    {
        private readonly IAppCenterService _appCenterService;
        /// <summary>
        /// Obtained once in the constructor and shared by every call.
        /// </summary>
        private ILiteCollection<LocalData> _localDataCollection;

        public StorageService(IAppCenterService appCenterService,
                              ILiteDatabase liteDatabase)
        {
            _appCenterService = appCenterService;

            // Get local data collection
            _localDataCollection = liteDatabase.GetCollection<LocalData>("LocalData");
        }

        #region IStorageService

        public async Task<bool> AddLocalDataAsync(string key, string data)
        {
            try
            {
                var localData = new LocalData()
                {
                    Id = key,
                    Data = data,
                    DateTime = DateTimeOffset.UtcNow
                };

                // Upsert replaces the document when the key already exists and inserts it
                // otherwise. Writing the same key twice therefore keeps only the latest data and
                // timestamp.
                _localDataCollection.Upsert(localData);

                // True is returned whenever no exception occurred. Failures surface as exceptions
                // rather than as false.
                return true;
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex);

                throw;
            }
        }

        public async Task<bool> DeleteLocalDataAsync(string key)
        {
            try
            {
                // LiteDB returns false when no document has this id, so deleting a missing key is
                // not an error.
                return _localDataCollection.Delete(key);
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex);

                throw;
            }
        }

        public async Task<string> GetLocalDataAsync(string key)
        {
            try
            {
                var localData = _localDataCollection.FindById(key);

                // A missing key gives a null document. The null-conditional then yields null
                // instead of throwing.
                return localData?.Data;
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex);

                throw;
            }
        }

        #endregion
    }
}
