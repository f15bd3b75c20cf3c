/*
 * Client-side gateway between the app's local database (reached through App.Database) and the
 * backend web API under Constants.ApplicationURL. Most download methods check that the network is
 * both allowed by configuration and actually connected, send a GET with the KeyName/KeySecret
 * headers, deserialize the JSON with Json.NET and usually write the result into the local database
 * before returning it. Reference tables use a per-table LastUpdates stamp so that only changes
 * since the last successful download are requested. Visit downloads fall back to local data when
 * anything fails. NewSynchronize walks the other way, uploading each pending visit with its
 * related records one at a time and then writing back server ids and upload stamps. Failures are
 * swallowed almost everywhere and turned into null, empty, false, 0 or local data, so callers must
 * treat those values as "nothing obtained".
 */
using TelviNix.Interfaces;
using TelviNix.Model;
using TelviNix.Utility;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TelviNix.Manager
{
    /// <summary>
    /// Stateless apart from two static fields: every request method builds, uses and disposes its
    /// own HttpClient, so calls do not depend on one another except through the local database they
    /// read and write.
    /// </summary>
    public class ConnectionManager
    {
        #region Singleton Implementation
        /// <summary>
        /// Created once when the type is first used; DefaultManager hands out this single instance,
        /// and the private setter means no outside code can replace it.
        /// </summary>
        private static ConnectionManager defaultInstance = new ConnectionManager();
        /// <summary>
        /// One MobileServiceClient shared by all instances because the field is static; the request
        /// methods below do not use it and build their own HttpClient each time.
        /// </summary>
        private static MobileServiceClient client = new MobileServiceClient(Constants.ApplicationURL);

        /// <summary>
        /// Access point used by the rest of the app; always returns the instance created in the
        /// field initializer.
        /// </summary>
        public static ConnectionManager DefaultManager
        {
            get
            {
                return ConnectionManager.defaultInstance;
            }
            private set
            {
                ConnectionManager.defaultInstance = value;
            }
        }
        #endregion

        /// <summary>
        /// Exposes the shared static MobileServiceClient, so every caller gets the same client
        /// object.
        /// </summary>
        public MobileServiceClient CurrentClient
        {
            get { return ConnectionManager.client; }
        }

        #region Login & Logout
        /// <summary>
        /// Offline login check against users already cached locally (as prepared by GetUserAsync):
        /// returns NoUserInDb for an empty list, Ok when a user with exactly this UserName exists
        /// and the stored ciphertext decrypts to the given password, and Ko in every other case. A
        /// null list or a null password throws instead of returning a result.
        /// </summary>
        public Utility.checkUserResult CheckUserOffline(List<AspNetUser> aspNetUsers, string username, string password)
        {
            // An empty cache is reported separately from a wrong login, so the caller can tell
            // "never logged in online on this device" apart from bad credentials.
            if (aspNetUsers.Count() == 0)
            {
                return checkUserResult.NoUserInDb;
            }

            // Find uses ordinary string equality, so the username match is case-sensitive and the
            // first matching user in list order wins if duplicates exist.
            var foundUser = aspNetUsers.Find(a => a.UserName == username);
            if(foundUser != null)
            {
                // The stored value is reversed with the same Crypto.pass and the per-user salt
                // that GetUserAsync used when it encrypted the password; a user whose salt or
                // ciphertext was never set cannot reach Ok.
                string decryptedPassword = Crypto.DecryptAes(foundUser.PasswordHashPclCrypto, Crypto.pass, foundUser.salt);

                // CompareTo returning 0 means the two strings are equal; any difference in length
                // or characters falls through to Ko.
                if(password.CompareTo(decryptedPassword) == 0)
                {
                    return checkUserResult.Ok;
                }
            }
            
            // Reached both when no user matches and when the password differs, so the two cases
            // give the same result.
            return checkUserResult.Ko;
        }

        /// <summary>
        /// Online login step: asks the server for the user record (also reporting app version and
        /// OS through the query string) and, on success, attaches a locally encrypted copy of the
        /// typed password so CheckUserOffline can verify later logins without a network. Returns
        /// null when offline, on any non-success status and on any exception.
        /// </summary>
        public async Task<AspNetUser> GetUserAsync(string userId, string password)
        {
            // Both conditions must hold: the configuration flag Constants.networkAvailable and the
            // live connectivity state from the Connectivity plugin; either one false skips the
            // request and returns null.
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());
                        // userId is appended as-is, without escaping; Device.RuntimePlatform
                        // supplies the platform name for the os parameter.
                        var uri = Constants.ApplicationURL + "api/account/getUserByUserIdAndSetVersionOs?userId=" + userId + "&appVersion=" + Constants.ApplicationVersion
                            + "&os=" + Device.RuntimePlatform;
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            AspNetUser user = JsonConvert.DeserializeObject<AspNetUser>(await response.Content.ReadAsStringAsync());

                            // A fresh salt is made on every successful online login, so the
                            // ciphertext stored for the same password changes from one login to
                            // the next; salt and ciphertext must be saved together because
                            // decryption needs the exact salt used here.
                            var salt = Crypto.CreateSalt(128);
                            var encryptedPassword = Crypto.EncryptAes(password, Crypto.pass, salt);
                            user.salt = salt;
                            user.PasswordHashPclCrypto = encryptedPassword;

                            return user;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            // Common exit for being offline, a non-success status, or a swallowed exception.
            return null;
        }
        #endregion

        /// <summary>
        /// Downloads enabled countries changed since the stored "Countries" stamp, saves them
        /// locally and returns them; returns null when offline or on any failure, with no local
        /// fallback.
        /// </summary>
        public async Task<List<Country>> getEnabledCountries()
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    // Key into the LastUpdates table; it must stay the same between calls or the
                    // delta stamp is lost and the next request goes out without a stamp.
                    string tableName = "Countries";
                    LastUpdates lastUpdateCountry = await App.Database.GetLastUpdate(tableName);
                    DateTime? lastUpdate = lastUpdateCountry?.LastUpdate;
                    // With no stored stamp an empty string is sent; otherwise the stored time is
                    // formatted as 14 digits, year first down to seconds, with no separators.
                    string lastUpdateString = lastUpdate == null ? "" : lastUpdate.Value.ToString("yyyyMMddHHmmss");

                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/country/getEnabledCountries?lastUpdate=" + lastUpdateString;
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<Country> countries = JsonConvert.DeserializeObject<List<Country>>(await response.Content.ReadAsStringAsync());

                            // Countries are saved before the new stamp is written; if saving
                            // throws, the catch skips the stamp update, so the next call asks
                            // again from the old stamp.
                            await App.Database.SaveCountries(countries);
                            // The new stamp is the device's UTC time taken after the download
                            // finished.
                            await App.Database.SaveLastUpdate(new LastUpdates { LastUpdate = DateTime.UtcNow, TableName = tableName });

                            return countries;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Same stamp-based pattern as getEnabledCountries for marketing material categories under
        /// the "MktgCategories" key, with the device language added to the request and the
        /// parameter named lastInsert rather than lastUpdate.
        /// </summary>
        public async Task<List<InventoryMktgMaterialCategory>> getMarketingCategories()
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    string tableName = "MktgCategories";
                    LastUpdates lastUpdateCategories = await App.Database.GetLastUpdate(tableName);
                    DateTime? lastUpdate = lastUpdateCategories?.LastUpdate;
                    string lastUpdateString = lastUpdate == null ? "" : lastUpdate.Value.ToString("yyyyMMddHHmmss");

                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        // Functions.GetDeviceLanguage picks the language the categories come back
                        // in; the stamp is shared across languages because the key does not
                        // include the language.
                        var uri = Constants.ApplicationURL + "api/inventoryMktgMaterial/getCategories?lastInsert=" + lastUpdateString + "&language=" + Functions.GetDeviceLanguage();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<InventoryMktgMaterialCategory> categories = JsonConvert.DeserializeObject<List<InventoryMktgMaterialCategory>>(await response.Content.ReadAsStringAsync());

                            await App.Database.SaveInventoryMktgMaterialsCategories(categories);
                            await App.Database.SaveLastUpdate(new LastUpdates { LastUpdate = DateTime.UtcNow, TableName = tableName });

                            return categories;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Same stamp-based pattern for cultures under the "Cultures" key, calling a route under
        /// the country controller; null when offline or on failure.
        /// </summary>
        public async Task<List<Culture>> getEnabledCultures()
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    string tableName = "Cultures";
                    LastUpdates lastUpdateCulture = await App.Database.GetLastUpdate(tableName);
                    DateTime? lastUpdate = lastUpdateCulture?.LastUpdate;
                    string lastUpdateString = lastUpdate == null ? "" : lastUpdate.Value.ToString("yyyyMMddHHmmss");

                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/country/getEnabledCultures?lastUpdate=" + lastUpdateString;
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<Culture> cultures = JsonConvert.DeserializeObject<List<Culture>>(await response.Content.ReadAsStringAsync());

                            await App.Database.SaveCultures(cultures);
                            await App.Database.SaveLastUpdate(new LastUpdates { LastUpdate = DateTime.UtcNow, TableName = tableName });

                            return cultures;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }

        #region Visits & InventorySpaces
        /// <summary>
        /// Returns the locally stored PLANNED visits after trying to refresh them from the server.
        /// The server list is filtered so local work is not overwritten, inventory spaces and
        /// planograms are refreshed for each kept visit, and the kept visits are saved. Every path
        /// ends by reading local storage, so offline, a failed request and an exception all return
        /// the existing local data rather than null.
        /// </summary>
        public async Task<List<Visit>> getPlannedVisits(string userId)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/visit/getPlannedVisits?userId=" + userId;
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<Visit> visits = JsonConvert.DeserializeObject<List<Visit>>(await response.Content.ReadAsStringAsync());

                            // Esclusione delle Visit che risultano ancora sincronizzate da fare
                            List<Visit> visitsDelete = JsonConvert.DeserializeObject<List<Visit>>(await response.Content.ReadAsStringAsync());
                            // Iterates a second, independently deserialized copy of the response
                            // so that RemoveAll can shrink visits inside the loop; removing from
                            // the list being enumerated would throw.
                            foreach (Visit visit in visitsDelete)
                            {
                                // A visit is dropped when the local database still holds
                                // unsynchronized work for its point of sale (idPos), so the
                                // download cannot overwrite data that has not been uploaded yet.
                                if (await App.Database.CheckVisitNotSynchronized(visit.idPos))
                                {
                                    visits.RemoveAll(v => v.id == visit.id);
                                }

                                // When the setting allows keeping opened visits across restarts, a
                                // visit that is open locally is also dropped, leaving the local
                                // in-progress copy untouched.
                                if(Constants.AllowKeepOpenedVisitsWhenRestart && await App.Database.CheckOpenVisit(visit.id))
                                {
                                    visits.RemoveAll(v => v.id == visit.id);
                                }
                            }

                            //Eliminazione della data di dateSynchroUpload per permettere il forzamento delle query : for BUG 858
                            foreach (Visit visit in visits)
                            {
                                // Clearing the upload stamp on each downloaded visit before
                                // saving; with it null the visit is stored as not yet uploaded.
                                visit.dateSynchroUpload = null;
                                // Called for the side effect of refreshing the point of sale's
                                // inventory spaces in local storage; the returned list is not used
                                // here.
                                await getEnabledInventorySpaces(visit.idPos);
                                var pointOfSale = visit.pos;
                                if (pointOfSale != null)
                                {
                                    await getPlanograms(pointOfSale.IdChain, pointOfSale.Id);
                                }
                            }

                            // Only the filtered list is saved; the visits removed above keep their
                            // local versions.
                            await App.Database.SaveVisits(visits);
                            // The result comes from local storage filtered by PLANNED state, so it
                            // also includes local visits the server did not return this time.
                            return await App.Database.GetMandatoryVisitsByState((int)VisitState.PLANNED);
                        }
                        else
                        {
                            // A non-success status gives the same local answer as being offline.
                            return await App.Database.GetMandatoryVisitsByState((int)VisitState.PLANNED);
                        }
                    }
                }
                catch (Exception e)
                {
                    return await App.Database.GetMandatoryVisitsByState((int)VisitState.PLANNED);
                }
            }
            else
            {
                return await App.Database.GetMandatoryVisitsByState((int)VisitState.PLANNED);
            }
        }

        /// <summary>
        /// Same flow as getPlannedVisits for CONFIRMED visits, with one addition: a visit that is
        /// open locally but has no check-in yet is overwritten by the server copy.
        /// </summary>
        public async Task<List<Visit>> getConfirmedVisits(string userId)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/visit/getConfirmedVisits?userId=" + userId;
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<Visit> visits = JsonConvert.DeserializeObject<List<Visit>>(await response.Content.ReadAsStringAsync());

                            // Esclusione delle Visit che risultano ancora sincronizzate da fare
                            List<Visit> visitsDelete = JsonConvert.DeserializeObject<List<Visit>>(await response.Content.ReadAsStringAsync());
                            // Walks the second deserialized copy so RemoveAll on visits is allowed
                            // inside the loop.
                            foreach (Visit visit in visitsDelete)
                            {
                                if (await App.Database.CheckVisitNotSynchronized(visit.idPos))
                                {
                                    visits.RemoveAll(v => v.id == visit.id);
                                }

                                if (Constants.AllowKeepOpenedVisitsWhenRestart && await App.Database.CheckOpenVisit(visit.id))
                                {
                                    visits.RemoveAll(v => v.id == visit.id);

                                    // Reached only when opened visits are kept across restarts and
                                    // this one is open locally; the visit is still removed from
                                    // the bulk save above.
                                    Visit visitInProgress = await App.Database.GetVisit(visit.id);
                                    // Only a local visit with no dateCheckIn is replaced by the
                                    // server version; once checked in, the local copy is kept as
                                    // it is.
                                    if(visitInProgress != null && visitInProgress.dateCheckIn == null)
                                    {
                                        await App.Database.SaveVisit(visit, false);
                                    }
                                }
                            }

                            //Eliminazione della data di dateSynchroUpload per permettere il forzamento delle query : for BUG 858
                            foreach (Visit visit in visits)
                            {
                                visit.dateSynchroUpload = null;
                                await getEnabledInventorySpaces(visit.idPos);
                                var pointOfSale = visit.pos;
                                if (pointOfSale != null)
                                {
                                    await getPlanograms(pointOfSale.IdChain, pointOfSale.Id);
                                }
                            }

                            await App.Database.SaveVisits(visits);
                            return await App.Database.GetMandatoryVisitsByState((int)VisitState.CONFIRMED);
                        }
                        else
                        {
                            return await App.Database.GetMandatoryVisitsByState((int)VisitState.CONFIRMED);
                        }
                    }
                }
                catch (Exception e)
                {
                    return await App.Database.GetMandatoryVisitsByState((int)VisitState.CONFIRMED);
                }
            }
            else
            {
                return await App.Database.GetMandatoryVisitsByState((int)VisitState.CONFIRMED);
            }
        }

        /// <summary>
        /// Fetches visits that can be self-scheduled, together with last-visit data, for the user;
        /// nothing is stored locally, and the result is never null: offline or on failure it is the
        /// empty list created at the start.
        /// </summary>
        public async Task<List<Visit>> getAutoschedulableVisits(string userId)
        {
            List<Visit> visits = new List<Visit>();

            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/visit/getAutoschedulableVisitsWithLastVisit?userId=" + userId;
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            visits = JsonConvert.DeserializeObject<List<Visit>>(await response.Content.ReadAsStringAsync());

                            return visits;
                        }
                    }
                }
                catch (Exception e)
                {
                    //return list empty
                }
            }

            // Reached when offline, on a non-success status or after the swallowed exception;
            // visits is still the empty list in all three cases.
            return visits;
        }

        /// <summary>
        /// Returns the inventory spaces of one point of sale. Points of sale with unsynchronized
        /// visits get an empty list and no download, so pending local spaces are not overwritten.
        /// Otherwise a fresh download is stamped and saved, and any failure falls back to the
        /// locally stored spaces.
        /// </summary>
        public async Task<List<InventorySpace>> getEnabledInventorySpaces(int idPos)
        {
            // Checked before connectivity, so this short-circuit applies offline too; callers such
            // as getPlannedVisits ignore the returned list in this case.
            if (await App.Database.CheckVisitNotSynchronized(idPos))
            {
                return new List<InventorySpace>();
            }

            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/inventorySpaces/getEnabledInventorySpaces?idPos=" + idPos.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<InventorySpace> inventorySpaces = JsonConvert.DeserializeObject<List<InventorySpace>>(await response.Content.ReadAsStringAsync());
                            foreach (InventorySpace inv in inventorySpaces)
                            {
                                // Every downloaded space is stamped with the same moment of
                                // download, marking it as matching the server copy at that time.
                                inv.dateSynchro = DateTime.UtcNow;
                            }

                            // The false argument is passed through to the database layer
                            // unchanged; NewSynchronize passes true when saving spaces it has just
                            // uploaded.
                            await App.Database.SaveInventorySpaces(inventorySpaces, false);

                            await App.Database.GetInventorySpaces(idPos);
                            // The downloaded list is returned, not the local reread on the line
                            // above, whose result is discarded.
                            return inventorySpaces;
                        }
                        else
                        {
                            return await App.Database.GetInventorySpaces(idPos);
                        }
                    }
                }
                catch (Exception e)
                {
                    return await App.Database.GetInventorySpaces(idPos);
                }
            }
            else
            {
                return await App.Database.GetInventorySpaces(idPos);
            }
        }
        #endregion

        #region Elementi secondari InventorySpaces
        /// <summary>
        /// Stamp-based download of inventory space types under the
        /// "InventorySpaceTypesWithPegsSlots" key, localized to the device language; null when
        /// offline or on failure.
        /// </summary>
        public async Task<List<InventorySpaceType>> getInventorySpaceTypes()
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    string tableName = "InventorySpaceTypesWithPegsSlots";
                    LastUpdates lastUpdateInventorySpaceType = await App.Database.GetLastUpdate(tableName);
                    DateTime? lastUpdate = lastUpdateInventorySpaceType?.LastUpdate;
                    string lastUpdateString = lastUpdate == null ? "" : lastUpdate.Value.ToString("yyyyMMddHHmmss");
                    // Reads the local types so an empty local table can be detected even when a
                    // stamp exists.
                    List<InventorySpaceType> localInventorySpaceTypes = await App.Database.GetInventorySpaceTypes(false);
                    // A stored stamp with no local rows would otherwise ask only for changes;
                    // clearing the stamp makes the request the same as a first download and
                    // refills the table.
                    if (localInventorySpaceTypes == null || localInventorySpaceTypes.Count <= 0)
                    {
                        lastUpdateString = "";
                    }

                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/inventorySpaces/getInventorySpacesTypes?lastUpdate=" + lastUpdateString + "&language=" + Functions.GetDeviceLanguage();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<InventorySpaceType> inventorySpaceTypes = JsonConvert.DeserializeObject<List<InventorySpaceType>>(await response.Content.ReadAsStringAsync());

                            await App.Database.SaveInventorySpaceTypes(inventorySpaceTypes);
                            await App.Database.SaveLastUpdate(new LastUpdates { LastUpdate = DateTime.UtcNow, TableName = tableName });
                            return inventorySpaceTypes;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Stamp-based download of promotion types under the "PromotionTypes" key, localized; saved
        /// and returned, or null when offline or on failure.
        /// </summary>
        public async Task<List<PromotionType>> getPromotionTypes()
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    string tableName = "PromotionTypes";
                    LastUpdates lastUpdatePromotionTypes = await App.Database.GetLastUpdate(tableName);
                    DateTime? lastUpdate = lastUpdatePromotionTypes?.LastUpdate;
                    string lastUpdateString = lastUpdate == null ? "" : lastUpdate.Value.ToString("yyyyMMddHHmmss");

                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/promotions/getPromotionType?lastUpdate=" + lastUpdateString + "&language=" + Functions.GetDeviceLanguage();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<PromotionType> PromotionTypes = JsonConvert.DeserializeObject<List<PromotionType>>(await response.Content.ReadAsStringAsync());

                            await App.Database.SavePromotionTypes(PromotionTypes);
                            await App.Database.SaveLastUpdate(new LastUpdates { LastUpdate = DateTime.UtcNow, TableName = tableName });
                            return PromotionTypes;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Posts the visit as JSON to the scheduling endpoint and returns the integer from the
        /// response body. There is no connectivity check; offline, the request throws and the catch
        /// leads to 0, the same value returned for a non-success status.
        /// </summary>
        public async Task<int> scheduleVisit(Visit visit)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                    client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                    String uri = Constants.ApplicationURL + "api/visit/scheduleVisit";
                    string inputJson = JsonConvert.SerializeObject(visit);
                    HttpContent inputContent = new ByteArrayContent(Encoding.UTF8.GetBytes(inputJson));
                    inputContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    HttpResponseMessage response = await client.PostAsync(uri, inputContent);

                    // A null response is tested before IsSuccessStatusCode so the body is read
                    // only on a successful status.
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        // The body must be a bare JSON number; anything else throws inside the try
                        // and ends in 0.
                        return JsonConvert.DeserializeObject<int>(responseContent);
                    }
                }
            }
            catch (Exception e)
            {

            }

            return 0;
        }

        /// <summary>
        /// Posts the visit to update its confirmed-for-execution date and returns the server's
        /// boolean; false on non-success, on exception, or when offline (no connectivity check
        /// here).
        /// </summary>
        public async Task<bool> UpdateVisitDateConfirmedForExec(Visit visit)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                    client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                    String uri = Constants.ApplicationURL + "api/visit/updateVisitDateConfirmedForExec";
                    string inputJson = JsonConvert.SerializeObject(visit);
                    HttpContent inputContent = new ByteArrayContent(Encoding.UTF8.GetBytes(inputJson));
                    inputContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    HttpResponseMessage response = await client.PostAsync(uri, inputContent);

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<bool>(responseContent);
                    }
                }
            }
            catch (Exception e)
            {

            }

            return false;
        }

        /// <summary>
        /// Posts a PdfEmail to the visit report endpoint; true means only that the server answered
        /// with a success status, since the body is never read.
        /// </summary>
        public async Task<bool> sendReportVisit(PdfEmail pdfEmail)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                    client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                    String uri = Constants.ApplicationURL + "api/visit/reportVisit";
                    string inputJson = JsonConvert.SerializeObject(pdfEmail);
                    HttpContent inputContent = new ByteArrayContent(Encoding.UTF8.GetBytes(inputJson));
                    inputContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    HttpResponseMessage response = await client.PostAsync(uri, inputContent);

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        // Success depends on the status code alone.
                        return true;
                    }
                }
            }
            catch (Exception e)
            {

            }

            return false;
        }

        #region Competitors & Brands
        /// <summary>
        /// Stamp-based brand download under the "BrandList" key: saves, restamps and returns the
        /// downloaded brands, or null when offline or on failure.
        /// </summary>
        public async Task<List<Brand>> getBrands()
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    string tableName = "BrandList";
                    LastUpdates lastUpdateBrand = await App.Database.GetLastUpdate(tableName);
                    DateTime? lastUpdate = lastUpdateBrand?.LastUpdate;
                    string lastUpdateString = lastUpdate == null ? "" : lastUpdate.Value.ToString("yyyyMMddHHmmss");

                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/brand/getBrands?lastUpdate=" + lastUpdateString;
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<Brand> brands = JsonConvert.DeserializeObject<List<Brand>>(await response.Content.ReadAsStringAsync());

                            await App.Database.SaveBrands(brands);
                            await App.Database.SaveLastUpdate(new LastUpdates { LastUpdate = DateTime.UtcNow, TableName = tableName });

                            // Local brands are reread here but the result is discarded; the
                            // downloaded list is what gets returned.
                            await App.Database.GetBrands();
                            return brands;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }
        #endregion

        #region Note & Rating
        /// <summary>
        /// Fetches the notes for a point of sale without storing them; null when offline or on
        /// failure.
        /// </summary>
        public async Task<List<VisitNote>> getVisitNotes(int posId)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/inventory/getVisitNotes?posId=" + posId.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<VisitNote> resp = JsonConvert.DeserializeObject<List<VisitNote>>(await response.Content.ReadAsStringAsync());
                            return resp;

                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Fetches the ratings for a point of sale without storing them; null when offline or on
        /// failure.
        /// </summary>
        public async Task<List<VisitRating>> getVisitRating(int posId)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/inventory/getVisitRating?posId=" + posId.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<VisitRating> resp = JsonConvert.DeserializeObject<List<VisitRating>>(await response.Content.ReadAsStringAsync());
                            return resp;

                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }

        #endregion

        #region Send Errors
        /// <summary>
        /// Calls a test endpoint and returns the JSON string it sends back, or an empty string when
        /// disconnected or on failure.
        /// </summary>
        public async Task<string> Test()
        {
            string test = "";
            // Unlike most methods here, only live connectivity is checked;
            // Constants.networkAvailable is not consulted.
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/test/stringTest";
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            test = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return test;
        }
        #endregion

        #region Survey
        /// <summary>
        /// Downloads the surveys for a user and point of sale, saves them locally and returns them.
        /// There is no local fallback: offline, a non-success status and an exception all give
        /// null.
        /// </summary>
        public async Task<List<Survey>> getSurveys(string userId, long posId)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/survey/getSurveysNew?userId=" + userId + "&posId=" + posId.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<Survey> surveys = JsonConvert.DeserializeObject<List<Survey>>(await response.Content.ReadAsStringAsync());

                            await App.Database.SaveSurveys(surveys);
                            return surveys;
                        }
                        else
                        {
                            // Non-success status; the local survey table is left as it was.
                            return null;
                        }
                    }
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region Orders
        /// <summary>
        /// Downloads order fulfillment types, saves and returns them. The local copy is read only
        /// when offline; when online, a non-success status or an exception returns null.
        /// </summary>
        public async Task<List<OrderFulfillmentType>> getOrderFulfillmentTypes()
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/orders/getFulfillmentTypes";
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<OrderFulfillmentType> orderFulfillmentTypes = JsonConvert.DeserializeObject<List<OrderFulfillmentType>>(await response.Content.ReadAsStringAsync());

                            await App.Database.SaveOrderFulfillmentTypes(orderFulfillmentTypes);
                            return orderFulfillmentTypes;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            else
            {
                // Offline is the only path that returns locally stored types.
                var orderFulfillmentTypes = await App.Database.GetOrderFulfillmentTypes();
                return orderFulfillmentTypes;
            }
        }
        /// <summary>
        /// Same as getOrderFulfillmentTypes but asks for the device language; both write through
        /// the same SaveOrderFulfillmentTypes, so whichever ran last decides what is stored
        /// locally.
        /// </summary>
        public async Task<List<OrderFulfillmentType>> getOrderFulfillmentTypesLocalization()
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/orders/getFulfillmentTypesLocalization?ISOLanguageCode=" + Functions.GetDeviceLanguage();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<OrderFulfillmentType> orderFulfillmentTypes = JsonConvert.DeserializeObject<List<OrderFulfillmentType>>(await response.Content.ReadAsStringAsync());

                            await App.Database.SaveOrderFulfillmentTypes(orderFulfillmentTypes);
                            return orderFulfillmentTypes;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            else
            {
                var orderFulfillmentTypes = await App.Database.GetOrderFulfillmentTypes();
                return orderFulfillmentTypes;
            }
        }
        #endregion

        #region Datafeed
        /// <summary>
        /// Stamp-based download of data-feed products in the device language. A missing stamp first
        /// empties the local table. A non-empty download is merged or inserted depending on whether
        /// local rows exist. The stamp is then renewed. Offline it returns local products; when
        /// online, any failure gives null.
        /// </summary>
        public async Task<List<DataFeedProduct>> getDataFeedProducts()
        {

            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {

                try
                {
                    string tableName = "DataFeedProductsFamilies";
                    LastUpdates lastUpdateDataFeedProduct = await App.Database.GetLastUpdate(tableName);

                    //The case where we have not yet been in the table or the table has been deleted
                    if (lastUpdateDataFeedProduct == null)
                    {
                        // No stamp means a first download or a reset stamp table; clearing local
                        // products first means the stamp-less download is not stored on top of old
                        // rows.
                        await App.Database.DeleteDataFeedProducts();
                    }

                    DateTime? lastUpdate = lastUpdateDataFeedProduct?.LastUpdate;
                    string lastUpdateString = lastUpdate == null ? "" : lastUpdate.Value.ToString("yyyyMMddHHmmss");

                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/datafeed/getProductsNew?" + "&lastUpdate=" + lastUpdateString + "&languageA2=" + Functions.GetDeviceLanguage();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<DataFeedProduct> products = JsonConvert.DeserializeObject<List<DataFeedProduct>>(await response.Content.ReadAsStringAsync());

                            // An empty delta writes nothing to the product table but still renews
                            // the stamp below.
                            if (products.Count > 0)
                            {
                                var nProductsLocales = 0;
                                try
                                {
                                    nProductsLocales = (await App.Database.GetDataFeedProducts()).Count;
                                }
                                catch (Exception e)
                                {
                                    // If counting local rows throws, the table is treated as
                                    // non-empty so the update-or-insert path is used, as the
                                    // comment below explains.
                                    nProductsLocales = 1;
                                }

                                // Example: 0 local rows leads to SaveDataFeedProducts, a plain
                                // insert; 1 or more, or a failed count, leads to
                                // SaveOrUpdateDataFeedProducts, which must cope with rows already
                                // present.
                                if (nProductsLocales > 0)
                                {
                                    // se presente un errore nella query del local database la tabella può risultare vuota
                                    // in altri casi in cui sia impossibile l'inserimento non si eliminano i record della tabella
                                    await App.Database.SaveOrUpdateDataFeedProducts(products);

                                }
                                else
                                {
                                    await App.Database.SaveDataFeedProducts(products);
                                }

                            }

                            // Reached for both empty and non-empty downloads, so each successful
                            // call moves the stamp forward.
                            await App.Database.SaveLastUpdate(new LastUpdates { LastUpdate = DateTime.UtcNow, TableName = tableName });
                            // Rereads local products; the result is discarded and the downloaded
                            // list is returned.
                            await App.Database.GetDataFeedProducts();

                            return products;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            else
            {
                // Offline path returns whatever is stored locally.
                return await App.Database.GetDataFeedProducts();
            }
        }

        /// <summary>
        /// Same stamp-driven flow as getDataFeedProducts for competitor products, but nothing is
        /// returned and every failure is silent; callers only see its effect on local storage.
        /// </summary>
        public async Task getDataFeedProductsCompetitors()
        {

            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {

                try
                {
                    // The key carries its own suffix, so its stamp is independent of the product
                    // stamp and changing the string causes a full reload after a local delete.
                    string tableName = "DataFeedProductCompetitors20190222";
                    LastUpdates lastUpdateDataFeedProductCompetitors = await App.Database.GetLastUpdate(tableName);

                    //The case where we have not yet been in the table or the table has been deleted
                    if (lastUpdateDataFeedProductCompetitors == null)
                    {
                        await App.Database.DeleteDataFeedProductsCompetitors();
                    }

                    DateTime? lastUpdate = lastUpdateDataFeedProductCompetitors?.LastUpdate;
                    string lastUpdateString = lastUpdate == null ? "" : lastUpdate.Value.ToString("yyyyMMddHHmmss");

                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/datafeed/getProductsCompetitors?" + "&lastUpdate=" + lastUpdateString;
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<DataFeedProductCompetitors> products = JsonConvert.DeserializeObject<List<DataFeedProductCompetitors>>(await response.Content.ReadAsStringAsync());

                            if (products.Count > 0)
                            {
                                var nProducts = 0;

                                try
                                {
                                    nProducts = (await App.Database.GetDataFeedProductsCompetitors()).Count;
                                }
                                catch (Exception e)
                                {
                                    nProducts = 1;
                                }

                                if (nProducts > 0)
                                {
                                    await App.Database.SaveOrUpdateDataFeedProductsCompetitors(products);

                                }
                                else
                                {
                                    await App.Database.SaveDataFeedProductsCompetitors(products);
                                }

                            }

                            await App.Database.SaveLastUpdate(new LastUpdates { LastUpdate = DateTime.UtcNow, TableName = tableName });
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Asks the server for a price-list photo reference for a country, SKU and barcode,
        /// returning the deserialized string or an empty string when disconnected or on failure;
        /// nothing is cached.
        /// </summary>
        public async Task<string> getPriceListPhotos(string country, string sku, string barcode)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {

                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/datafeed/getPricelistPhotos?countryA2=" + country + "&sku=" + sku + "&barcode=" + barcode;
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            string url = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());

                            return url;
                        }
                        else
                        {
                            return "";
                        }
                    }
                }
                catch (Exception e)
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }
        #endregion

        #region Planogram
        /// <summary>
        /// Downloads planograms for a point of sale and saves them. idChain is used only offline,
        /// where local planograms are read by chain. When online, a non-success status or an
        /// exception returns null, not local data.
        /// </summary>
        public async Task<List<Planogram>> getPlanograms(int idChain, int idPos)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        // The online request filters by idPos only; idChain is not sent.
                        var uri = Constants.ApplicationURL + "api/planograms/getPlanograms?idPos=" + idPos.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<Planogram> planograms = JsonConvert.DeserializeObject<List<Planogram>>(await response.Content.ReadAsStringAsync());

                            await App.Database.SavePlanograms(planograms);

                            return planograms;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            else
            {
                // Offline lookup is by chain, so it can return a different set than the online
                // request for the same point of sale.
                return await App.Database.GetPlanograms(idChain);
            }
        }

        /// <summary>
        /// Fetches a file's bytes through the backend proxy for the given storage uri; returns an
        /// empty array, never null, when offline or on failure.
        /// </summary>
        public async Task<byte[]> getFileBlobStorage(string uri)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        // The target uri is escaped with EscapeDataString because it is itself
                        // passed as a query value and may contain '/', '?' or '&'.
                        var uriGet = Constants.ApplicationURL + "api/file/getFileBlobStorage" + "?uri=" + Uri.EscapeDataString(uri);
                        var response = await client.GetAsync(uriGet);

                        if (response.IsSuccessStatusCode)
                        {
                            // The body is a JSON string; Json.NET reads a byte[] from a base64
                            // string, so the returned array is already decoded bytes.
                            byte[] res = JsonConvert.DeserializeObject<byte[]>(await response.Content.ReadAsStringAsync());

                            return res;
                        }
                        else
                        {
                            return new byte[0];
                        }
                    }
                }
                catch (Exception e)
                {
                    return new byte[0];
                }
            }
            else
            {
                return new byte[0];
            }
        }
        #endregion

        /// <summary>
        /// Outcome of NewSynchronize: NothinToSync when the app is online and no visits are
        /// pending, Ko when at least one visit failed or the run was stopped by an exception,
        /// otherwise Ok.
        /// </summary>
        public enum SynchronizationResult
        {
            Ok,
            Ko,
            NothinToSync
        }

        /// <summary>
        /// Uploads pending visits one at a time, updating lMessage with progress as "done/total".
        /// For each visit the server is first asked whether it already has it. If not, the visit
        /// and every related local record are gathered into one SynchronizationObject and posted,
        /// and on success server ids and upload stamps are written back locally. Failures are
        /// counted rather than thrown, and if error reporting is enabled a text report is sent at
        /// the end. When offline nothing is attempted and Ok is returned because no failure is
        /// counted.
        /// </summary>
        public async Task<SynchronizationResult> NewSynchronize(Label lMessage)
        {
            // Collects per-visit error text (server errorSync, status codes, exception details),
            // sent only when at least one visit failed.
            string errorMessageReport = "";
            // Running trace of the steps reached, with timestamps around object creation and the
            // post, appended to the error report to show where a run stopped.
            string section = "";

            // The lists without the "single" prefix accumulate across all visits and are used only
            // for the error report; they are never sent.
            List<InventorySpace> inventorySpaces = new List<InventorySpace>();
            List<InventorySpaceVisit> inventorySpacesVisits = new List<InventorySpaceVisit>();
            List<InventoryProduct> inventoryProducts = new List<InventoryProduct>();

            List<InventoryPromotion> inventoryPromotions = new List<InventoryPromotion>();

            List<InventoryMktgMaterial> inventoryMktgMaterials = new List<InventoryMktgMaterial>();
            List<InventoryMktgMaterialsCategories> inventoryMktgMaterialsCategories = new List<InventoryMktgMaterialsCategories>();
            List<PlanogramUpdate> planograms = new List<PlanogramUpdate>();

            List<Photo> photos = new List<Photo>();

            List<Order> orders = new List<Order>();
            List<SurveyAnswer> answers = new List<SurveyAnswer>();

            List<Visit> visits = new List<Visit>();

            List<InventorySpaceUpdate> inventorySpacesUpdate = new List<InventorySpaceUpdate>();
            List<Contact> contacts = new List<Contact>();
            List<VisitNote> notes = new List<VisitNote>();
            List<VisitRating> ratings = new List<VisitRating>();

            List<ExternalPromotionEvaluation> evaluations = new List<ExternalPromotionEvaluation>();

            // The "single" lists hold only the current visit's records and form the upload
            // payload; they are cleared at the start of each visit.
            List<Visit> singleVisit = new List<Visit>();
            List<InventorySpace> singleInventorySpaces = new List<InventorySpace>();
            List<InventorySpaceVisit> singleInventorySpacesVisits = new List<InventorySpaceVisit>();
            List<InventoryProduct> singleInventoryProducts = new List<InventoryProduct>();

            List<InventoryPromotion> singleInventoryPromotions = new List<InventoryPromotion>();

            List<InventoryMktgMaterial> singleInventoryMktgMaterials = new List<InventoryMktgMaterial>();
            List<InventoryMktgMaterialsCategories> singleInventoryMktgMaterialsCategories = new List<InventoryMktgMaterialsCategories>();
            List<PlanogramUpdate> singlePlanograms = new List<PlanogramUpdate>();

            List<Photo> singlePhotos = new List<Photo>();

            List<Order> singleOrders = new List<Order>();
            List<SurveyAnswer> singleAnswers = new List<SurveyAnswer>();

            List<InventorySpaceUpdate> singleInventorySpacesUpdate = new List<InventorySpaceUpdate>();
            List<Contact> singleContacts = new List<Contact>();
            List<VisitNote> singleNotes = new List<VisitNote>();
            List<VisitRating> singleRatings = new List<VisitRating>();

            List<ExternalPromotionEvaluation> singleEvaluations = new List<ExternalPromotionEvaluation>();

            // Counts visits that failed for any reason; any value above 0 makes the result Ko and
            // triggers the error report.
            int numberVisitsNotSynchronized = 0;


            try
            {
                if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
                {
                    visits = await App.Database.GetSynchroVisits();

                    // With no pending visits the method returns before any network call or report.
                    if (visits.Count == 0)
                    {
                        return SynchronizationResult.NothinToSync;
                    }

                    var nVisit = 0;

                    // Shows "0/N" before the first visit; inside the loop the counter is raised
                    // first, so the first visit shows "1/N".
                    lMessage.Text = nVisit.ToString() + "/" + visits.Count.ToString();

                    foreach (var visit in visits)
                    {
                        nVisit++;
                        lMessage.Text = nVisit.ToString() + "/" + visits.Count.ToString();

                        //CHECKING IF VISIT ALREADY SYNCHRONIZED
                        bool alreadySync = false;
                        bool successStatusCode = false;
                        // A short one-minute timeout for the existence check, separate from the
                        // long upload client; if this call throws, the outer catch stops the whole
                        // loop and the remaining visits are not tried.
                        using (HttpClient clientGetVisit = new HttpClient() { Timeout = TimeSpan.FromMinutes(1) })
                        {
                            var uri = Constants.ApplicationURL + "api/synchronization/CheckVisit?idVisit=" + visit.id;
                            var response = await clientGetVisit.GetAsync(uri);

                            successStatusCode = response.IsSuccessStatusCode;

                            if (successStatusCode)
                            {
                                alreadySync = JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync());
                            }
                        }

                        // Three outcomes: check succeeded and the server lacks the visit, upload
                        // it; server already has it, only stamp it locally; check returned a
                        // non-success status, count a failure and move on.
                        if (successStatusCode && !alreadySync)
                        {
                            // Clearing every per-visit list keeps records of the previous visit
                            // out of this visit's payload.
                            singleVisit.Clear();
                            singleInventorySpaces.Clear();
                            singleInventorySpacesVisits.Clear();
                            singleInventoryProducts.Clear();
                            singleInventoryPromotions.Clear();
                            singleInventoryMktgMaterials.Clear();
                            singleInventoryMktgMaterialsCategories.Clear();
                            singlePlanograms.Clear();
                            singlePhotos.Clear();
                            singleOrders.Clear();
                            singleAnswers.Clear();
                            singleInventorySpacesUpdate.Clear();
                            singleContacts.Clear();
                            singleNotes.Clear();
                            singleRatings.Clear();
                            singleEvaluations.Clear();

                            singleVisit.Add(visit);
                            section += "Visit " + visit.id.ToString() + Environment.NewLine;

                            // Each query runs twice so the accumulated list and the payload list
                            // hold separate object instances; changes made to payload objects
                            // below do not alter the report copies.
                            inventorySpaces.AddRange(await App.Database.GetSynchroInventorySpaces(visit.idPos));
                            singleInventorySpaces.AddRange(await App.Database.GetSynchroInventorySpaces(visit.idPos));

                            inventorySpacesVisits.AddRange(await App.Database.GetSynchroInventorySpaceVisits(visit.id));
                            singleInventorySpacesVisits.AddRange(await App.Database.GetSynchroInventorySpaceVisits(visit.id));

                            inventoryPromotions.AddRange(await App.Database.GetSynchroInventoryPromotions(visit.id));
                            singleInventoryPromotions.AddRange(await App.Database.GetSynchroInventoryPromotions(visit.id));

                            photos.AddRange(await App.Database.GetPhotosByIdVisit(visit.id));
                            singlePhotos.AddRange(await App.Database.GetPhotosByIdVisit(visit.id));

                            orders.AddRange(await App.Database.GetOrder(visit.id));
                            singleOrders.AddRange(await App.Database.GetOrder(visit.id));

                            answers.AddRange(await App.Database.GetSurveyAnswers(visit.id));
                            singleAnswers.AddRange(await App.Database.GetSurveyAnswers(visit.id));

                            // Planogram updates are looked up by the Id of the visit's point of
                            // sale; if that lookup returns null, the outer catch ends the run.
                            planograms.AddRange(await App.Database.GetPlanogramsUpdateByIdPos((await App.Database.GetPointOfSale(visit.idPos)).Id));
                            singlePlanograms.AddRange(await App.Database.GetPlanogramsUpdateByIdPos((await App.Database.GetPointOfSale(visit.idPos)).Id));

                            inventorySpacesUpdate.AddRange(await App.Database.GetInventorySpacesUpdate(visit.id));
                            singleInventorySpacesUpdate.AddRange(await App.Database.GetInventorySpacesUpdate(visit.id));

                            contacts.AddRange(await App.Database.GetSynchroContacts(visit.idPos));
                            singleContacts.AddRange(await App.Database.GetSynchroContacts(visit.idPos));

                            notes.AddRange(await App.Database.GetSynchroNotes(visit.id));
                            singleNotes.AddRange(await App.Database.GetSynchroNotes(visit.id));

                            ratings.AddRange(await App.Database.GetSynchroRating(visit.id));
                            singleRatings.AddRange(await App.Database.GetSynchroRating(visit.id));

                            evaluations.AddRange(await App.Database.GetSynchroExternalPromotionEvaluation(visit.id));
                            singleEvaluations.AddRange(await App.Database.GetSynchroExternalPromotionEvaluation(visit.id));


                            // Runs over every space collected so far in the run, including earlier
                            // visits', so the trace gains one line per accumulated space each
                            // time.
                            foreach (InventorySpace inv in inventorySpaces)
                            {
                                section += "InventorySpace" + Environment.NewLine;
                                if (inv.Id == 0)
                                {
                                    inv.Id = inv.localId;
                                }
                            }

                            // A space not yet known to the server has Id 0, so its localId is put
                            // in Id for the payload; the response handler later replaces it with
                            // the server id.
                            foreach (InventorySpace inv in singleInventorySpaces)
                            {
                                section += "SingleInventorySpace" + Environment.NewLine;
                                if (inv.Id == 0)
                                {
                                    inv.Id = inv.localId;
                                }

                                // Photos are also attached per space, by the space's localId, in
                                // addition to the visit-level photos.
                                photos.AddRange(await App.Database.GetPhotosByIdSpace(inv.localId));
                                singlePhotos.AddRange(await App.Database.GetPhotosByIdSpace(inv.localId));
                            }

                            // Acts on the report copies only and mirrors the id remapping done for
                            // the payload copies in the next loop.
                            foreach (InventorySpaceVisit inv in inventorySpacesVisits)
                            {
                                section += "InventorySpaceVisit" + Environment.NewLine;
                                InventorySpace invFromServer = await App.Database.GetInventorySpace(inv.idInvSpace, true);
                                if (invFromServer != null && invFromServer.Id != 0)
                                {
                                    inv.idInvSpace = invFromServer.Id;
                                }
                            }

                            // Where the referenced space already has a server Id, idInvSpace is
                            // switched from the local reference to that server Id before upload;
                            // otherwise it is left unchanged.
                            foreach (InventorySpaceVisit inv in singleInventorySpacesVisits)
                            {
                                section += "SingleInventorySpaceVisit" + Environment.NewLine;
                                InventorySpace invFromServer = await App.Database.GetInventorySpace(inv.idInvSpace, true);
                                if (invFromServer != null && invFromServer.Id != 0)
                                {
                                    inv.idInvSpace = invFromServer.Id;
                                }

                                // Products and marketing materials hang off the space-visit record
                                // (inv.id), so they are gathered per space visit, not per visit.
                                inventoryProducts.AddRange(await App.Database.GetSynchroInventoryProducts(inv.id));
                                inventoryMktgMaterials.AddRange(await App.Database.GetSynchroInventoryMktgMaterials(inv.id));

                                singleInventoryProducts.AddRange(await App.Database.GetSynchroInventoryProducts(inv.id));
                                singleInventoryMktgMaterials.AddRange(await App.Database.GetSynchroInventoryMktgMaterials(inv.id));

                                // Runs the marketing-material query a third time to reach each
                                // material's categories by material id.
                                foreach (InventoryMktgMaterial mktgMaterial in await App.Database.GetSynchroInventoryMktgMaterials(inv.id))
                                {
                                    section += "singleInventoryMktgMaterialsCategories" + Environment.NewLine;

                                    inventoryMktgMaterialsCategories.AddRange(await App.Database.GetSynchroInventoryMktgMaterialsCategories(mktgMaterial.id));
                                    singleInventoryMktgMaterialsCategories.AddRange(await App.Database.GetSynchroInventoryMktgMaterialsCategories(mktgMaterial.id));
                                }
                            }

                            // A twenty-minute timeout because the payload can carry every photo of
                            // the visit; only this client sends the keep-alive header.
                            using (HttpClient clientSynchronize = new HttpClient() { Timeout = TimeSpan.FromMinutes(20) })
                            {
                                section += "headers" + Environment.NewLine;
                                clientSynchronize.DefaultRequestHeaders.Add("Connection", "keep-alive");
                                clientSynchronize.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                                clientSynchronize.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                                section += "creationObject " + DateTime.UtcNow.ToString("dd-MM-yyyy HH:mm:ss") + Environment.NewLine;
                                var uri = Constants.ApplicationURL + "api/synchronization/synchronize";
                                // Only the "single" lists go into the payload, so each post
                                // carries exactly one visit and its related records.
                                SynchronizationObject synchronizationObject = new SynchronizationObject();
                                synchronizationObject.inventoryProducts = singleInventoryProducts;
                                synchronizationObject.inventorySpaces = singleInventorySpaces;
                                synchronizationObject.inventorySpacesVisits = singleInventorySpacesVisits;
                                synchronizationObject.visits = singleVisit;
                                synchronizationObject.inventoryPromotions = singleInventoryPromotions;
                                synchronizationObject.inventoryMktgMaterials = singleInventoryMktgMaterials;
                                synchronizationObject.inventoryMktgMaterialsCategories = singleInventoryMktgMaterialsCategories;
                                synchronizationObject.orders = singleOrders;
                                synchronizationObject.answers = singleAnswers;
                                synchronizationObject.photos = singlePhotos;
                                synchronizationObject.planograms = singlePlanograms;
                                synchronizationObject.contacts = singleContacts;
                                synchronizationObject.visitsRatings = singleRatings;
                                synchronizationObject.visitsNotes = singleNotes;
                                synchronizationObject.inventorySpacesUpdate = singleInventorySpacesUpdate;
                                synchronizationObject.externalPromotionEvaluations = singleEvaluations;

                                section += "EndCreationObject " + DateTime.UtcNow.ToString("dd-MM-yyyy HH:mm:ss") + Environment.NewLine;
                                try
                                {
                                    var inputJson = JsonConvert.SerializeObject(synchronizationObject);
                                    byte[] bytes = Encoding.UTF8.GetBytes(inputJson);

                                    var inputContent = new ByteArrayContent(bytes);

                                    int tries = 0;

                                    // Integer division gives whole megabytes: 26,214,400 bytes
                                    // gives 25 and is not resized, while 27,262,976 bytes gives 26
                                    // and triggers a pass. Each pass resizes every photo,
                                    // reserializes and recounts, stopping after 10 passes even if
                                    // the payload is still over the limit.
                                    while (((bytes.Length / 1024) / 1024) > 25 && tries < 10)
                                    {
                                        //Resize and reprocess JSON response
                                        for (int i = 0; i < singlePhotos.Count; i++)
                                        {
                                            var photo = singlePhotos[i];
                                            // Each photo's current bytes go through the platform
                                            // IImageResizer with 0.8f, so later passes shrink the
                                            // already-resized images again.
                                            var byteArrayResized = await Task.Run(() => DependencyService.Get<IImageResizer>().ResizeImage(singlePhotos[i].byteArrayImage, 0.8f));
                                            photo.byteArrayImage = byteArrayResized;
                                        }

                                        inputJson = JsonConvert.SerializeObject(synchronizationObject);
                                        bytes = Encoding.UTF8.GetBytes(inputJson);
                                        inputContent = new ByteArrayContent(bytes);

                                        tries++;
                                    }

                                    // Set after the loop because each pass replaces inputContent
                                    // with a new object that has no content type.
                                    inputContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                                    section += "BeginClientPostAsync " + DateTime.UtcNow.ToString("dd-MM-yyyy HH:mm:ss") + Environment.NewLine;
                                    var response = await clientSynchronize.PostAsync(uri, inputContent);
                                    section += "EndClientPostAsync " + DateTime.UtcNow.ToString("dd-MM-yyyy HH:mm:ss") + Environment.NewLine;

                                    if (response != null && response.IsSuccessStatusCode)
                                    {
                                        // A success status alone is not enough; the body's result
                                        // flag decides whether the visit counts as uploaded.
                                        SynchronizationObjectReturn responseReturn = JsonConvert.DeserializeObject<SynchronizationObjectReturn>(await response.Content.ReadAsStringAsync());

                                        if (responseReturn.result)
                                        {
                                            // newInventorySpaceIds is read in the same order as
                                            // singleInventorySpaces, while dateIns and dateUpd
                                            // have their own cursors that advance only for spaces
                                            // missing that date.
                                            int count = 0;
                                            int countDateIns = 0;
                                            int countDateUpd = 0;
                                            foreach (InventorySpace inv in singleInventorySpaces)
                                            {
                                                int oldId = inv.localId;
                                                inv.dateSynchro = DateTime.UtcNow;
                                                // Example: three spaces where the second already has
                                                // dateIns; all three take
                                                // newInventorySpaceIds[0..2], but only the first and
                                                // third consume dateIns, reading dateIns[0] and
                                                // dateIns[1].
                                                inv.Id = responseReturn.newInventorySpaceIds[count];
                                                // Spaces that already carry dateIns or dateUpd keep
                                                // them and do not consume an entry from the server
                                                // arrays.
                                                if (!inv.dateIns.HasValue)
                                                {
                                                    inv.dateIns = responseReturn.dateIns[countDateIns];
                                                    countDateIns++;
                                                }
                                                if (!inv.dateUpd.HasValue)
                                                {
                                                    inv.dateUpd = responseReturn.dateUpd[countDateUpd];
                                                    countDateUpd++;
                                                }

                                                // Child spaces point at their parent by the id used
                                                // in the payload, which for new spaces is localId,
                                                // so any child whose parentId equals the old localId
                                                // is pointed at the parent's new server Id.
                                                foreach (InventorySpace invChildren in singleInventorySpaces.FindAll(child => child.parentId == oldId))
                                                {
                                                    invChildren.parentId = inv.Id;
                                                }

                                                count++;
                                            }

                                            // Saving happens in a second loop so that all parent
                                            // ids are remapped before any space is written.
                                            foreach (InventorySpace inv in singleInventorySpaces)
                                            {
                                                await App.Database.SaveInventorySpace(inv, true);
                                            }

                                            foreach (PlanogramUpdate planogram in singlePlanograms)
                                            {
                                                // Each uploaded planogram update is reread from
                                                // local storage by plan and point of sale and saved
                                                // again.
                                                PlanogramUpdate localPlanogram = await App.Database.GetPlanogramUpdate(planogram.IdPlano, planogram.IdPos);
                                                await App.Database.SavePlanogramUpdate(localPlanogram);
                                            }

                                            foreach (Contact cnt in singleContacts)
                                            {
                                                // Once uploaded, contacts no longer carry pending
                                                // insert or update flags.
                                                cnt.toBeInserted = false;
                                                cnt.toBeUpdated = false;
                                                await App.Database.SaveContact(cnt);
                                            }

                                            foreach (InventorySpaceUpdate inventorySpaceUpdate in singleInventorySpacesUpdate)
                                            {
                                                // The space is found by its server id from the
                                                // update record; one missing locally is skipped.
                                                InventorySpace localSpace = await App.Database.GetInventorySpaceFromServer(inventorySpaceUpdate.IdInventorySpace);

                                                if (localSpace != null)
                                                {
                                                    localSpace.isEnabled = inventorySpaceUpdate.isEnabled;
                                                    localSpace.localDateUpd = DateTime.UtcNow;

                                                    await App.Database.SaveInventorySpace(localSpace, false);
                                                }
                                            }

                                            // The visit is stamped only after all related records
                                            // are written back, so a failure earlier leaves it
                                            // without a new upload stamp.
                                            visit.dateSynchroUpload = DateTime.UtcNow;
                                            visit.dateUpd = DateTime.UtcNow;
                                            await App.Database.SaveVisit(visit, false);

                                            // Only evaluations belonging to this visit are flagged
                                            // Synchronized; the check guards against records tied
                                            // to another visit.
                                            foreach (ExternalPromotionEvaluation evaluation in singleEvaluations)
                                            {
                                                if (evaluation.IdVisit == visit.id)
                                                {
                                                    evaluation.Synchronized = true;
                                                    await App.Database.SaveExternalPromotionEvaluation(evaluation);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The server handled the request but reported a
                                            // failure; its errorSync text goes into the report and
                                            // no local record is changed.
                                            numberVisitsNotSynchronized++;
                                            errorMessageReport = errorMessageReport + "Error: " + responseReturn.errorSync + Environment.NewLine;
                                        }
                                    }
                                    else
                                    {
                                        // Non-success status: status code and body text are
                                        // recorded for the report.
                                        numberVisitsNotSynchronized++;

                                        if (response != null)
                                        {
                                            errorMessageReport = errorMessageReport + "Status code: " + response.StatusCode.ToString() + Environment.NewLine
                                                                    + "content: " + (response.Content != null ? await response.Content.ReadAsStringAsync() : null) + Environment.NewLine;
                                        }
                                        else
                                        {
                                            errorMessageReport = errorMessageReport + "Response is null" + Environment.NewLine;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // An exception during serialization, resizing, posting or
                                    // write-back fails only this visit; the loop goes on with the
                                    // next one.
                                    numberVisitsNotSynchronized++;

                                    errorMessageReport += "Error: " + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine;
                                    errorMessageReport = errorMessageReport + e.ToString() + Environment.NewLine;
                                }
                            }
                        }
                        else if (alreadySync)
                        {
                            // The server already holds this visit, so it is stamped as uploaded
                            // locally without sending anything, keeping it from being counted as
                            // pending here again.
                            visit.dateSynchroUpload = DateTime.UtcNow;
                            visit.dateUpd = DateTime.UtcNow;

                            await App.Database.SaveVisit(visit, false);
                        }
                        else
                        {
                            // The existence check returned a non-success status, so the visit is
                            // counted as failed without an upload attempt.
                            numberVisitsNotSynchronized++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when the local read, a progress update or an existence check throws; the
                // remaining visits are skipped and the run counts one more failure.
                numberVisitsNotSynchronized++;

                errorMessageReport += "Error: " + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine;
                errorMessageReport = errorMessageReport + e.ToString() + Environment.NewLine;
            }

            // Reports are sent only when the setting allows it and something failed; a failure
            // while building or sending the report is swallowed so it cannot change the result.
            if (Constants.SendErrorReports && numberVisitsNotSynchronized > 0)
            {
                try
                {
                    errorMessageReport = errorMessageReport + "OS: " + Device.RuntimePlatform + " - Version: " + Constants.ApplicationVersion + Environment.NewLine;

                    errorMessageReport = errorMessageReport + "Trace: " + section + Environment.NewLine;


                    // The report lists every pending visit and each accumulated list through its
                    // ToString, so its size grows with all the data collected in the run.
                    errorMessageReport += "Visits: " + visits.Count + Environment.NewLine;
                    foreach (var element in visits)
                    {
                        errorMessageReport += element.ToString() + Environment.NewLine;
                    }

                    errorMessageReport += "InventorySpaces: " + inventorySpaces.Count + Environment.NewLine;
                    foreach (var element in inventorySpaces)
                    {
                        errorMessageReport += element.ToString() + Environment.NewLine;
                    }

                    errorMessageReport += "inventorySpacesVisits: " + inventorySpacesVisits.Count + Environment.NewLine;
                    foreach (var element in inventorySpacesVisits)
                    {
                        errorMessageReport += element.ToString() + Environment.NewLine;
                    }

                    errorMessageReport += "inventoryProducts: " + inventoryProducts.Count + Environment.NewLine;
                    foreach (var element in inventoryProducts)
                    {
                        errorMessageReport += element.ToString() + Environment.NewLine;
                    }

                    errorMessageReport += "inventoryPromotions: " + inventoryPromotions.Count + Environment.NewLine;
                    foreach (var element in inventoryPromotions)
                    {
                        errorMessageReport += element.ToString() + Environment.NewLine;
                    }

                    errorMessageReport += "inventoryMktgMaterials: " + inventoryMktgMaterials.Count + Environment.NewLine;
                    foreach (var element in inventoryMktgMaterials)
                    {
                        errorMessageReport += element.ToString() + Environment.NewLine;
                    }

                    errorMessageReport += "planograms: " + planograms.Count + Environment.NewLine;
                    foreach (var element in planograms)
                    {
                        errorMessageReport += element.ToString() + Environment.NewLine;
                    }

                    errorMessageReport += "photos: " + photos.Count + Environment.NewLine;
                    foreach (var element in photos)
                    {
                        errorMessageReport += element.ToString() + Environment.NewLine;
                    }

                    errorMessageReport += "orders: " + orders.Count + Environment.NewLine;
                    foreach (var element in orders)
                    {
                        errorMessageReport += element.ToString() + Environment.NewLine;
                    }

                    errorMessageReport += "answers: " + answers.Count + Environment.NewLine;
                    foreach (var element in answers)
                    {
                        errorMessageReport += element.ToString() + Environment.NewLine;
                    }

                    errorMessageReport += "InventorySpaceUpdate: " + inventorySpacesUpdate.Count + Environment.NewLine;
                    foreach (var element in inventorySpacesUpdate)
                    {
                        errorMessageReport += element.ToString() + Environment.NewLine;
                    }

                    errorMessageReport += "ExternalPromotionEvaluation: " + evaluations.Count + Environment.NewLine;
                    foreach (var element in evaluations)
                    {
                        errorMessageReport += element.ToString() + Environment.NewLine;
                    }

                    // Sends the assembled text through TextReport, which attaches the current user
                    // id.
                    await TextReport(errorMessageReport);
                }
                catch (Exception e)
                {
                }
            }

            // A single failed visit is enough for Ko, even if all the others were uploaded.
            if (numberVisitsNotSynchronized > 0)
            {
                return SynchronizationResult.Ko;
            }
            else
            {
                return SynchronizationResult.Ok;
            }
        }

        /// <summary>
        /// Posts an error report, named after the current user and UTC time, to the synchronization
        /// error endpoint; every failure, including a missing "userId" application property, is
        /// swallowed and the response is not checked.
        /// </summary>
        public async Task TextReport(string errorMessage)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                    client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                    // Application properties must hold "userId"; if the key is missing the indexer
                    // throws and no report is sent.
                    string userId = Application.Current.Properties["userId"].ToString();
                    // The name combines the user id with a second-resolution UTC time, so two
                    // reports from the same user in the same second get the same name.
                    string fileName = userId + "_" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

                    var body = new SynchronizationErrorReport
                    {
                        fileName = fileName,
                        report = "User: " + userId + Environment.NewLine + errorMessage
                    };

                    String uri = Constants.ApplicationURL + "api/synchronization/reportError";
                    string inputJson = JsonConvert.SerializeObject(body);
                    HttpContent inputContent = new ByteArrayContent(Encoding.UTF8.GetBytes(inputJson));

                    inputContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    // Fire-and-forget: the response is ignored, so a server-side rejection is
                    // never noticed.
                    await client.PostAsync(uri, inputContent);
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Posts the user record to the account endpoint and returns the server's boolean; false
        /// when offline, on non-success status or on exception.
        /// </summary>
        public async Task<bool> SetUser(AspNetUser user)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/account/setUser";

                        string inputJson = JsonConvert.SerializeObject(user);
                        HttpContent inputContent = new ByteArrayContent(Encoding.UTF8.GetBytes(inputJson));

                        inputContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                        var response = await client.PostAsync(uri, inputContent);

                        if (response != null && response.IsSuccessStatusCode)
                        {
                            bool resp = JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync());
                            return resp;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return false;
        }

        #region Report
        /// <summary>
        /// Downloads stock data for a point of sale, saves it locally and returns it; null when
        /// offline or on failure, with no local fallback.
        /// </summary>
        public async Task<List<Stock>> getReportStock(int idPos)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/report/getStock?posId=" + idPos.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<Stock> stock = JsonConvert.DeserializeObject<List<Stock>>(await response.Content.ReadAsStringAsync());
                            await App.Database.SaveStock(stock);

                            return stock;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Downloads sell-out data for a point of sale, saves and returns it; null when offline or
        /// on failure.
        /// </summary>
        public async Task<List<SellOut>> getReportSellOut(int idPos)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/report/getSellOut?posId=" + idPos.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<SellOut> sellout = JsonConvert.DeserializeObject<List<SellOut>>(await response.Content.ReadAsStringAsync());
                            await App.Database.SaveSellOut(sellout);

                            return sellout;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Downloads share data for a user and point of sale, saves and returns it; null when
        /// offline or on failure.
        /// </summary>
        public async Task<List<Share>> GetReportShare(string userId, int posId)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/report/getShare?userId=" + userId + "&posId=" + posId.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<Share> share = JsonConvert.DeserializeObject<List<Share>>(await response.Content.ReadAsStringAsync());
                            await App.Database.SaveShare(share);

                            return share;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Fetches out-of-stock inventory products from the last visit at a point of sale without
        /// storing them; null when offline or on failure.
        /// </summary>
        public async Task<List<InventoryProduct>> getLastVisitOOS(int idPos)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/inventory/getLastVisitOOS?posId=" + idPos.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<InventoryProduct> resp = JsonConvert.DeserializeObject<List<InventoryProduct>>(await response.Content.ReadAsStringAsync());
                            return resp;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }
        /// <summary>
        /// Fetches promotions recorded at the last visit of a point of sale without storing them;
        /// null when offline or on failure.
        /// </summary>
        public async Task<List<InventoryPromotion>> getLastVisitPromotions(int idPos)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/inventory/getLastVisitPromotions?posId=" + idPos.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<InventoryPromotion> resp = JsonConvert.DeserializeObject<List<InventoryPromotion>>(await response.Content.ReadAsStringAsync());
                            return resp;

                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Fetches the photos of the last inventory at a point of sale without storing them; null
        /// when offline or on failure.
        /// </summary>
        public async Task<List<Photo>> GetLastVisitInventoryPhotos(int posId)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/report/getLastInventoryPhotos?posId=" + posId.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<Photo> resp = JsonConvert.DeserializeObject<List<Photo>>(await response.Content.ReadAsStringAsync());
                            return resp;

                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Fetches the last visit's planogram compliance records for a point of sale without
        /// storing them; null when offline or on failure.
        /// </summary>
        public async Task<List<PlanogramPOSCompliance>> getLastPlanogramPosCompliance(int posId)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/inventory/getLastVisitPlanogramCompliances?posId=" + posId.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<PlanogramPOSCompliance> resp = JsonConvert.DeserializeObject<List<PlanogramPOSCompliance>>(await response.Content.ReadAsStringAsync());
                            return resp;

                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }



        #endregion

        #region POS
        /// <summary>
        /// Downloads a point of sale's contacts, marks them as neither to insert nor to update,
        /// saves and returns them; null when offline or on failure.
        /// </summary>
        public async Task<List<Contact>> getContacts(int idPos)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/pos/getContacts?idPos=" + idPos.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            var contacts = JsonConvert.DeserializeObject<List<Contact>>(await response.Content.ReadAsStringAsync());

                            // Downloaded contacts are stored with both flags false, the same state
                            // NewSynchronize gives contacts after a successful upload.
                            contacts.ForEach(c => c.toBeInserted = false);
                            contacts.ForEach(c => c.toBeUpdated = false);
                            await App.Database.SaveContacts(contacts);
                            return contacts;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }
        #endregion

        #region Notification
        /// <summary>
        /// Registers a push-notification token for the user; success is recorded only by clearing
        /// Constants.mustSynchronizeToken, so a failed attempt leaves the flag set.
        /// </summary>
        public async Task registerForPushNotifications(string userId, string token)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/push/registerForPushNotifications";
                        uri += "?userId=" + userId + "&registrationToken=" + token;

                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            // Cleared only on a success status; offline or on failure the flag
                            // keeps its value, so the registration can be tried again later.
                            Constants.mustSynchronizeToken = false;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }
        }

        /// <summary>
        /// Asks the server to check for push notifications of the given type for a user and point
        /// of sale; the response is ignored and failures are swallowed.
        /// </summary>
        public async Task lookForPushNotifications(string userId, NotificationType notificationType, int posId)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/push/lookForPushNotifications";
                        // The enum is sent as its integer value, so the server relies on the
                        // NotificationType numbering staying as it is.
                        uri += "?userId=" + userId + "&type=" + ((int)notificationType).ToString() + "&posId=" + posId.ToString();

                        await client.GetAsync(uri);
                    }
                }
                catch (Exception e)
                {

                }
            }
        }
        #endregion

        #region Errors
        /// <summary>
        /// Sends an error text to the server through a GET query, tagged with the current user when
        /// one is known; everything is silent on failure.
        /// </summary>
        public async Task sendError(string error)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        // Stays empty when the "userId" property is missing, so errors from before
                        // login are still sent, just without a user.
                        string userId = "";
                        try
                        {
                            userId = Application.Current.Properties["userId"].ToString();
                        }
                        catch (Exception e)
                        {

                        }

                        var uri = Constants.ApplicationURL + "api/error/sendError";
                        // A null error is sent as an empty string; the text is escaped because it
                        // becomes a query value.
                        uri += "?error=" + Uri.EscapeDataString(error ?? "") + "&userId=" + userId;

                        await client.GetAsync(uri);
                    }
                }
                catch (Exception e)
                {

                }
            }
        }
        #endregion

        #region DateTime
        /// <summary>
        /// Returns the server's current time, or the device's UTC time when offline or on any
        /// failure; the caller cannot tell which source was used.
        /// </summary>
        public async Task<DateTime> GetServerDateTime()
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        var uri = Constants.ApplicationURL + "api/visit/getUtcNow";
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            DateTime res = JsonConvert.DeserializeObject<DateTime>(await response.Content.ReadAsStringAsync());
                            return res;
                        }
                    }
                }
                catch
                {

                }
            }

            // Fallback for offline, non-success and exceptions alike.
            return DateTime.UtcNow;
        }
        #endregion

        #region ExternalPromotion
        /// <summary>
        /// Downloads the enabled external promotions for a user on the given day and replaces the
        /// whole local set with them; null when offline or on failure.
        /// </summary>
        public async Task<List<ExternalPromotion>> DownloadingExternalPromotion(string userId, DateTime dateNow)
        {
            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());

                        // Only the calendar day is sent, formatted as eight digits, year first;
                        // the time of day is dropped.
                        string date = dateNow.ToString("yyyyMMdd");

                        var uri = Constants.ApplicationURL + "api/externalPromotion/getExternalPromotionsMobile?userId=" + userId + "&date=" + date + "&onlyEnabled=1";
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            List<ExternalPromotion> listPromo = JsonConvert.DeserializeObject<List<ExternalPromotion>>(await response.Content.ReadAsStringAsync());
                            //删除全部Promotion,保存最新获取下来的Promotions
                            await App.Database.DeleteAllPromo();
                            // The delete above runs first, so the stored set becomes exactly the
                            // downloaded list; if saving throws after the delete, local promotions
                            // stay empty and null is returned.
                            await App.Database.SaveExternalPromotions(listPromo);
                            return listPromo;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }
        #endregion

        #region Inventory VisitInProgress
        /// <summary>
        /// Downloads the last-visit inventory products for a visit's point of sale, replaces the
        /// locally stored ones for that point of sale and returns them; offline or on failure the
        /// result is an empty list, never null.
        /// </summary>
        public async Task<List<InventoryProductLastVisit>> DownloadLastVisitInventories(Visit visit)
        {
            List<InventoryProductLastVisit> listInventory = new List<InventoryProductLastVisit>();

            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("KeyName", Functions.GetKeyName());
                        client.DefaultRequestHeaders.Add("KeySecret", Functions.GetKeySecret());
                        var uri = Constants.ApplicationURL + "api/inventorySpaces/getInventoryProductsLastVisit?idPos=" + visit.idPos.ToString()+ "&idVisit=" + visit.id.ToString();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            var listInvProducts = JsonConvert.DeserializeObject<List<InventoryProductLastVisit>>(await response.Content.ReadAsStringAsync());
                            // Deleting by idPos before saving keeps rows from older downloads for
                            // the same point of sale from mixing with the new ones.
                            await App.Database.DeleteLastInventoryProductsByIdPos(visit.idPos);
                            await App.Database.SaveLastInventoryProductsLastVisit(listInvProducts);
                            return listInvProducts;
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }

            // Still the empty list created at the start when nothing was downloaded.
            return listInventory;
        }
        #endregion
    }
}
