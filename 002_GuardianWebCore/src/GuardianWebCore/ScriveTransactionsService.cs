/*
 * Keeps an in-memory list of pending transaction requests, each found by its Guid and living three
 * minutes from creation. Every public method first calls CleanUp to drop expired entries and then
 * takes the semaphore for its own list access, so a lookup never returns an entry past its
 * ExpirationDate. The semaphore is static, so all instances of the service share one lock, though
 * each instance has its own list.
 */
using GuardianWebCore.Scrive.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UMS;
using UMS.Common;

namespace GuardianWebCore
{
    public class ScriveTransactionsService
    {
        /// <summary>
        /// Only touched while RequestAsyncLock is held, since List&lt;T&gt; itself is not
        /// thread-safe.
        /// </summary>
        private readonly List<ScriveTransactionRequest> ScriveTransactionRequests = new();
        /// <summary>
        /// An initial count of 1 makes this a mutual-exclusion lock; each WaitAsync is paired with
        /// Release in a finally block.
        /// </summary>
        private static readonly System.Threading.SemaphoreSlim RequestAsyncLock = new System.Threading.SemaphoreSlim(1);

        public async Task<ScriveTransactionRequest> AddRequest(Guid Guid, UMSPrograms UMSProgram, Provider Provider, LanguageCodes LanguageCode, bool EmployeeLogin = false)
        {
            // CleanUp takes and releases the lock itself, so the purge and the add below are two
            // separate critical sections.
            await CleanUp();
            // Local time, matching the DateTime.Now comparison in CleanUp; a request made at 10:00
            // is purged by the first call after 10:03.
            ScriveTransactionRequest Request = new()
            {
                Guid = Guid,
                ExpirationDate = DateTime.Now.AddMinutes(3),
                Provider = Provider,
                LanguageCode = LanguageCode,
                EmployeeLogin = EmployeeLogin,
                UMSProgram = UMSProgram,
            };

            await RequestAsyncLock.WaitAsync();
            try
            {
                ScriveTransactionRequests.Add(Request);
            }
            finally
            {
                RequestAsyncLock.Release();
            }

            return Request;
        }

        public async Task<ScriveTransactionRequest> GetRequest(Guid guid)
        {
            await CleanUp();
            // Guid.Empty is rejected as if it were a null argument.
            if (guid == default(Guid)) throw new ArgumentNullException(nameof(guid));

            ScriveTransactionRequest FoundRequest;
            await RequestAsyncLock.WaitAsync();
            try
            {
                FoundRequest = ScriveTransactionRequests.FirstOrDefault(x => x.Guid == guid);
            }
            finally
            {
                RequestAsyncLock.Release();
            }

            // A missing or already expired Guid ends in a UMSException rather than a null result.
            return FoundRequest ?? throw new UMSException("Scrive Request not found", UMSExceptionCode.WebSettingsNotFound);
        }

        public async Task DeleteRequest(Guid guid)
        {
            // Deleting an unknown or expired Guid is a silent no-op.
            await CleanUp();
            await RequestAsyncLock.WaitAsync();
            try
            {
                var FoundRequest = ScriveTransactionRequests.FirstOrDefault(x => x.Guid == guid);

                if (FoundRequest != null)
                {
                    ScriveTransactionRequests.Remove(FoundRequest);
                }
            }
            finally
            {
                RequestAsyncLock.Release();
            }
        }

        public async Task CleanUp()
        {
            await RequestAsyncLock.WaitAsync();
            try
            {
                ScriveTransactionRequests.RemoveAll(x => x.ExpirationDate < DateTime.Now);
            }
            finally
            {
                RequestAsyncLock.Release();
            }
        }
    }

    [Serializable()]
    public class ScriveTransactionRequest
    {
        public string Username { get; set; }
        public Guid Guid { get; set; } = new Guid();
        public bool EmployeeLogin { get; set; } = false;
        public DateTime ExpirationDate { get; set; }

        public Provider Provider { get; set; }

        public UMSPrograms UMSProgram { get; set; }

        public LanguageCodes LanguageCode { get; set; }

        public TransactionMitIdCompletionData TransactionMitIdCompletionData { get; set; } = null;
    }
}
