/*
 * Static data layer over one shared SQLite connection that stores PlanoEquipa records, their
 * PlanoEquipaSM children, ServerRequest rows and the SMSRequest rows sent for them.
 * InitializeDatabase must run before any other method: it opens the connection through the
 * platform's IDatabaseConnection and brings the schema to LATEST_VERSION, tracked in SQLite's
 * user_version. A plan and its children are linked by PlanoEquipaSM.PlanoEquipaId equal to
 * PlanoEquipa.Id. StreetMarketings is not a column, so read methods fill it through the join
 * helpers and write methods save the children next to the plan. The SMS helpers pick providers
 * from a semicolon-separated list of numbers, using the SMSRequest rows already stored for a
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SQLite;
using Xamarin.Forms;
using MasterApp.Model;
using MasterAppLib.Models;
using MasterAppLib.Utils;

namespace MasterApp.Data
{
    public class DataStore
    {
        /// <summary>
        /// Schema version written to user_version after a fresh create or an upgrade; the migration
        /// switch must reach it from every older version.
        /// </summary>
        private const int LATEST_VERSION = 3;
        /// <summary>
        /// Shared by every method; it stays null until InitializeDatabase runs, so calling anything
        /// else first fails.
        /// </summary>
        private static SQLiteConnection database;

        /// <summary>
        /// Opens the connection lazily and runs the upgrade only on that first call, so later calls
        /// return the same instance with no schema checks.
        /// </summary>
        public static SQLiteConnection InitializeDatabase()
        {
            //Initializes the SQLite database.
            if (database == null)
            {
                database = DependencyService.Get<IDatabaseConnection>().DbConnection();
                UpgradeDatabaseIfNecessary();
            }

            return database;
        }

        private static void SetDatabaseToVersion(int version)
        {
            // user_version is an integer slot in the SQLite file header that persists between
            // openings and reads 0 in a new file.
            database.Execute($"PRAGMA user_version = {version}");
        }

        private static int GetDatabaseVersion()
        {
            return database.ExecuteScalar<int>("pragma user_version");
        }

        private static void UpgradeDatabaseIfNecessary()
        {
            int currentVersion = GetDatabaseVersion();

            // Not sure why it is not working right for these 2 tables, but if you check to see if the PlanoEquipa table
            //   already exists before trying to create it, it magically bypasses the SMSRequest creation problem. So sad.
            if (currentVersion == 0 && database.GetTableInfo("PlanoEquipa").Count > 0)
                currentVersion = 1;

            // A new database gets all four tables at once and is stamped straight to
            // LATEST_VERSION, so none of the migration steps below run for it.
            if (currentVersion == 0)
            {
                database.CreateTable<PlanoEquipa>();
                database.CreateTable<PlanoEquipaSM>();
                database.CreateTable<ServerRequest>();
                database.CreateTable<SMSRequest>();

                SetDatabaseToVersion(LATEST_VERSION);
            }
            else if (currentVersion < LATEST_VERSION)
            {
                switch (currentVersion)
                {
                    // Version 1 linked children and server requests through a PlanoEquipaID column
                    // instead of the local Id; this step rewrites those links to Id.
                    case 1:
                        // Upgrade from V 1.0.14 to V1.0.15

                        // Add ModoTeste
                        database.Execute($"ALTER TABLE PlanoEquipa ADD COLUMN ModoTeste INTEGER");
                        
                        // Change PlanoEquipaSM to PlanoEquipa->StreetMarketings
                        var planosEquipa = GetPlanosEquipa();
                        foreach (var planoEquipa in planosEquipa)
                        {
                            // GetPlanosEquipa already appended rows matched on the new Id, which
                            // under version 1 may belong to a different plan; clearing leaves only
                            // the relinked rows.
                            planoEquipa.StreetMarketings.Clear();
                            // PlanoEquipaID is not a property of the model, so it can only be read
                            // with raw SQL; it is the key the version 1 children still point at.
                            int planoEquipaId = database.ExecuteScalar<int>("SELECT PlanoEquipaID FROM PlanoEquipa WHERE Id=?", planoEquipa.Id);
                            foreach (PlanoEquipaSM psm in database.Table<PlanoEquipaSM>().Where(sm => sm.PlanoEquipaId == planoEquipaId))
                            {
                                psm.PlanoEquipaId = planoEquipa.Id;
                                planoEquipa.StreetMarketings.Add(psm);
                            }
                            planoEquipa.ModoTeste = false;
                            // CreationDate only comes with step 2, so the plan's row cannot be
                            // written whole yet: ModoTeste is set alone, then the relinked
                            // PlanoEquipaSM rows are saved with their new PlanoEquipaId.
                            database.Execute("UPDATE PlanoEquipa SET ModoTeste = ? WHERE Id = ?", planoEquipa.ModoTeste, planoEquipa.Id);
                            database.UpdateAll(planoEquipa.StreetMarketings);
                        }

                        // Change Server requests ObjectId to new Id's of a PlanoEquipa instead of a PlanoEquipaSM
                        var serverRequests = GetServerRequests();
                        foreach (var serverRequest in serverRequests)
                        {
                            // ObjectId held the old PlanoEquipaID; a request with no matching plan
                            // keeps its ObjectId unchanged.
                            PlanoEquipa planoEquipa = database.Query<PlanoEquipa>(
                                "SELECT * FROM PlanoEquipa WHERE PlanoEquipaID= ?", serverRequest.ObjectId)
                                .FirstOrDefault();
                            if (planoEquipa != null)
                            {
                                serverRequest.ObjectId = planoEquipa.Id;
                                UpdateServerRequest(serverRequest);
                            }
                        }
                        // C# does not allow falling through between cases, so the jump makes a
                        // version 1 database also run the version 2 step.
                        goto case 2;
                        
                    // Upgrade from V 1.0.15 to V1.0.16 and above
                    case 2:
                        database.Execute($"ALTER TABLE PlanoEquipa ADD COLUMN CreationDate DATETIME");
                        // Every existing plan is stamped with the moment of the upgrade, so
                        // DeleteOldPlanosEquipa starts aging never-started plans from there.
                        foreach (PlanoEquipa pe in database.Table<PlanoEquipa>())
                        {        
                            pe.CreationDate = DateTime.Now;
                            database.Update(pe);
                        }

                        break;
                    
                    case 3:
                    case 4:
                        break;
                    default:
                        throw new Exception("Falhou migração da base de dados.");
                }
                // Written once after the switch, so a version 1 database gets a single stamp after
                // both steps have run.
                SetDatabaseToVersion(LATEST_VERSION);
            }
        }

        #region PlanoEquipa Functions
        /// <summary>
        /// Returns null when no row has this Id; otherwise returns the plan with its children
        /// attached.
        /// </summary>
        public static PlanoEquipa GetPlanoEquipa(int id)
        {
            //Returns a specific item by id.
            PlanoEquipa planoEquipa = database.Table<PlanoEquipa>().FirstOrDefault(s => s.Id == id);
            
            if (planoEquipa != null)
                JoinPlanoEquipaSMtoPlanoEquipa(planoEquipa);
            return planoEquipa;
        }

        /// <summary>
        /// Both the credential and the test mode must match, so a plan with the same Credencial in
        /// the other mode is not returned.
        /// </summary>
        public static PlanoEquipa GetPlanoEquipaByCredencial(string credencial, bool modoTeste)
        {
            //Returns a specific item by credencial.
            PlanoEquipa planoEquipa = database.Table<PlanoEquipa>().FirstOrDefault(p => p.Credencial == credencial && p.ModoTeste == modoTeste);
            if (planoEquipa != null)
                JoinPlanoEquipaSMtoPlanoEquipa(planoEquipa);
            return planoEquipa;
        }

        /// <summary>
        /// Insert fills planoEquipa.Id with the new key, and the children need it before they are
        /// inserted. The result counts rows: a plan with 3 children returns 1 + 3 = 4.
        /// </summary>
        public static int AddPlanoEquipa(PlanoEquipa planoEquipa)
        {
            //Adds a new item into the database.
            int result = database.Insert(planoEquipa);
            foreach (var psm in planoEquipa.StreetMarketings)
            {
                psm.PlanoEquipaId = planoEquipa.Id;
            }
            result += database.InsertAll(planoEquipa.StreetMarketings);
            return result;
        }

        /// <summary>
        /// Children are written by their own Id with UpdateAll only; this method inserts no new
        /// PlanoEquipaSM rows.
        /// </summary>
        public static int UpdatePlanoEquipa(PlanoEquipa planoEquipa)
        {
            //Updates a specific item.
            int result = database.Update(planoEquipa);
            result += database.UpdateAll(planoEquipa.StreetMarketings);
            return result;
        }

        /// <summary>
        /// Children are deleted before the plan, and the result adds up the rows removed from both
        /// tables.
        /// </summary>
        public static int DeletePlanoEquipa(int id)
        {
            //Deletes a specific item.
            PlanoEquipa planoEquipa = GetPlanoEquipa(id);
            int result = 0;
            foreach (var psm in planoEquipa.StreetMarketings)
            {
                result += database.Delete(psm);
            }
            result += database.Delete(planoEquipa);

            return result;
        }

        /// <summary>
        /// Runs one child query per plan to fill StreetMarketings.
        /// </summary>
        public static IEnumerable<PlanoEquipa> GetPlanosEquipa()
        {
            List<PlanoEquipa> planosEquipa = database.Table<PlanoEquipa>().ToList();
            JoinPlanoEquipaSMtoPlanosEquipa(planosEquipa);
            return planosEquipa;
        }

        public static IEnumerable<PlanoEquipa> GetPlanosEquipaByModoTeste(bool modoTeste)
        {
            //Returns all items in the database.
            List<PlanoEquipa> planosEquipa = database.Table<PlanoEquipa>().Where(p=> p.ModoTeste == modoTeste).ToList();
            JoinPlanoEquipaSMtoPlanosEquipa(planosEquipa);
            return planosEquipa;
        }

        /// <summary>
        /// AddRange appends, so running a join on a plan whose list is already filled duplicates
        /// its children.
        /// </summary>
        private static void JoinPlanoEquipaSMtoPlanosEquipa(IEnumerable<PlanoEquipa> planosEquipa)
        {
            foreach (PlanoEquipa planoEquipa in planosEquipa)
            {
                planoEquipa.StreetMarketings.AddRange(
                    database.Table<PlanoEquipaSM>().Where(sm => sm.PlanoEquipaId == planoEquipa.Id));
            }
        }

        public static void JoinPlanoEquipaSMtoPlanoEquipa(PlanoEquipa planoEquipa)
        {
            planoEquipa.StreetMarketings.AddRange(
                    database.Table<PlanoEquipaSM>().Where(sm => sm.PlanoEquipaId == planoEquipa.Id));
        }

        /// <summary>
        /// Deletes plans older than two months. A plan whose SNEDataUltInicio is at tick 0 is
        /// treated as never started and is judged by CreationDate. For example, a plan last started
        /// 70 days ago is removed, while one started 30 days ago stays.
        /// </summary>
        public static void DeleteOldPlanosEquipa()
        {
            var nullDate = new DateTime(0);
            var oldDateTime = DateTime.Now.AddMonths(-2);
            var planosEquipa = database.Table<PlanoEquipa>()
                .Where(p => (p.SNEDataUltInicio != nullDate && p.SNEDataUltInicio <= oldDateTime) || 
                            (p.SNEDataUltInicio == nullDate && p.CreationDate <= oldDateTime));
            foreach (PlanoEquipa planoEquipa in planosEquipa)
            {
                // Goes through DeletePlanoEquipa so that the plan's children are removed as well.
                DeletePlanoEquipa(planoEquipa.Id);
            }
        }
        #endregion

        #region ServerRequest
        /// <summary>
        /// Returns null when no request has this Id.
        /// </summary>
        public static ServerRequest GetServerRequest(int requestId)
        {
            return database.Table<ServerRequest>().FirstOrDefault(r => r.Id == requestId);
        }

        public static int AddServerRequest(ServerRequest serverRequest)
        {
            return database.Insert(serverRequest);
        }

        public static int UpdateServerRequest(ServerRequest serverRequest)
        {
            return database.Update(serverRequest);
        }

        public static int DeleteServerRequest(int id)
        {
            ServerRequest serverRequest = GetServerRequest(id);
            return database.Delete(serverRequest);
        }
        #endregion

        #region ServerRequest Client Provider Data Functions
        /// <summary>
        /// ObjectId holds a PlanoEquipa Id, so this finds the first request for the plan that is
        /// not yet Finished, or null.
        /// </summary>
        public static ServerRequest GetUnfinishedServerRequest(int planoEquipaId)
        {
            return database.Table<ServerRequest>().FirstOrDefault(r =>!r.Finished && r.ObjectId == planoEquipaId);
        }

        /// <summary>
        /// Returns the newest SentDate among this request's SMS rows, or null if none has been
        /// sent.
        /// </summary>
        public static DateTime? GetServerRequestLastSMSSentDate(int serverRequestId)
        {
            SMSRequest smsReq = database.Table<SMSRequest>().
                Where(r => r.ServerRequestId == serverRequestId).OrderByDescending(r => r.SentDate).FirstOrDefault();
            if (smsReq != null)
            {
                return smsReq.SentDate;
            }
            return null;
        }

        public static List<ServerRequest> GetServerRequests()
        {
            return database.Table<ServerRequest>().ToList();
        }

        /// <summary>
        /// Returns true only if every number in the semicolon-separated list has at least one
        /// SMSRequest for this request. For example, "A;B" with rows only for A returns false.
        /// </summary>
        public static bool GetRequestSentThruAllProviders(int serverRequestId, string numerosProvedorSMS)
        {
            var query = database.Table<SMSRequest>().
                Where(r => r.ServerRequestId == serverRequestId);

            string[] providers = numerosProvedorSMS.Split(';');
            foreach (var provider in providers)
            {
                if (!query.Any(r=>r.ServerRequestId == serverRequestId && r.NumeroProvedorSMS == provider))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rotates through the providers after the one used by the newest SMS. With "A;B;C", a last
        /// SMS sent via B gives C, and one sent via C wraps to A. A number not in the list gives
        /// IndexOf -1, which becomes index 0, and no SMS at all also gives A.
        /// </summary>
        public static string GetNextSMSProvider(int serverRequestId, string numerosProvedorSMS)
        {
            SMSRequest smsReq = database.Table<SMSRequest>().
                Where(r => r.ServerRequestId == serverRequestId).OrderByDescending(r => r.SentDate).FirstOrDefault();
            if (smsReq != null)
            {
                string[] providers = numerosProvedorSMS.Split(';');
                int providerIndex = Array.IndexOf(providers, smsReq.NumeroProvedorSMS);
                ++providerIndex;
                if (providerIndex < providers.Length)
                {
                    return providers[providerIndex];
                }
            }
            return (numerosProvedorSMS.Split(';'))[0];
        }
        #endregion

        #region ServerRequest SMS Functions
        public static SMSRequest GetSMSRequest(int smsRequestId)
        {
            return database.Table<SMSRequest>().FirstOrDefault(r => r.Id == smsRequestId);
        }

        public static int AddSMSRequest(SMSRequest smsRequest)
        {
            return database.Insert(smsRequest);
        }

        public static int UpdateSMSRequest(SMSRequest smsRequest)
        {
            return database.Update(smsRequest);
        }

        public static int DeleteSMSRequest(int id)
        {
            SMSRequest smsRequest = GetSMSRequest(id);
            return database.Delete(smsRequest);
        }

        /// <summary>
        /// Counts every SMS row stored for the request.
        /// </summary>
        public static int GetSMSRequestSentCount(int serverRequestId)
        {
            return database.Table<SMSRequest>().Where(r => r.ServerRequestId == serverRequestId).Count();
        }

        public static List<SMSRequest> GetSMSRequests()
        {
            return database.Table<SMSRequest>().ToList();
        }
        #endregion
    }
}
