/*
 * Keeps one process-wide cache of units, keyed by SMID and by name, and fills it from the
 * semantics service. Initialise creates the shared instance on the first call; later calls only
 * fill keys that are still empty. The two public update methods differ only in which stored key
 * they send. UpdateCache requests just the SMIDs not yet cached and turns each returned type-0
 * record into two linked Unit entries. GetUnits only reads the cache, so a caller must update
 * first to see units that are missing.
 */
using SMCore.Computable.Misc;
using SMCore.Global.Models;
using SMCore.Semantics.Methods;
using SMCore.Semantics.Models;
using SMCore.Semantics.Models.Requests;
using SMCore.Semantics.Models.Responses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalvaTo.Units.Models
{
    public class CacheManager
    {
        /// <summary>
        /// The setter is public but the getter is private, so outside code can write the key but
        /// can only test whether it is empty, through isEmptyGetSemanticListKey.
        /// </summary>
        public string GetSemanticsListKey { private get; set; }
        public bool isEmptyGetSemanticListKey { get { return string.IsNullOrEmpty(GetSemanticsListKey); } }

        public string GetSemanticsKey { private get; set; }
        public bool isEmptyGetSemanticKey { get { return string.IsNullOrEmpty(GetSemanticsKey); } }

        /// <summary>
        /// Set only by Initialise and null until its first call; Converter throws while it is null.
        /// </summary>
        public static CacheManager Instance { get; private set; }

        public static CacheManager Initialise(string getSemanticsKey = null, string getSemanticListKey = null)
        {
            if (Instance == null)
                Instance = new CacheManager(getSemanticsKey, getSemanticListKey);
            else
            {
                // A non-empty key is never replaced. For example, Initialise("a") followed by
                // Initialise("b") keeps "a", while Initialise(null, "x") sets the list key only if
                // it is still empty.
                if (!string.IsNullOrEmpty(getSemanticsKey) && string.IsNullOrEmpty(Instance.GetSemanticsKey))
                    Instance.GetSemanticsKey = getSemanticsKey;
                if (!string.IsNullOrEmpty(getSemanticListKey) && string.IsNullOrEmpty(Instance.GetSemanticsListKey))
                    Instance.GetSemanticsListKey = getSemanticListKey;
            }
            return Instance;
        }

        /// <summary>
        /// Holds one Unit per SMID; UpdateCache links units to these same objects, so the
        /// conversion graph is shared across requests.
        /// </summary>
        Dictionary<ulong, Unit> UnitSMID { get; set; } = new Dictionary<ulong, Unit>();
        /// <summary>
        /// Groups units by name, in a list because distinct SMIDs can carry the same name.
        /// </summary>
        Dictionary<string, List<Unit>> UnitString { get; set; } = new Dictionary<string, List<Unit>>();

        CacheManager(string getSemanticsKey = null, string getSemanticListKey = null)
        {
            GetSemanticsKey = getSemanticsKey;
            GetSemanticsListKey = getSemanticListKey;
        }

        /// <summary>
        /// SMIDs that are not cached are left out without error, so callers compare Count with the
        /// request size. A repeated SMID in the input would make Add throw, which is why callers
        /// pass a set.
        /// </summary>
        public Dictionary<ulong, Unit> GetUnits(IEnumerable<ulong> smids)
        {
            var result = new Dictionary<ulong, Unit>();
            foreach (var smid in smids)
                if (UnitSMID.TryGetValue(smid, out Unit unit))
                    result.Add(smid, unit);
            return result;
        }

        /// <summary>
        /// Fetches only SMIDs not yet cached, under GetSemanticsKey.
        /// </summary>
        public Alert UpdateCacheGetSemantics(HashSet<ulong> smids, SMCore.Config.Server server = default(SMCore.Config.Server))
        {
            return UpdateCache(smids, GetSemanticsKey, server);
        }

        /// <summary>
        /// Fetches only SMIDs not yet cached, under GetSemanticsListKey.
        /// </summary>
        public Alert UpdateCacheGetSemanticList(HashSet<ulong> smids, SMCore.Config.Server server = default(SMCore.Config.Server))
        {
            return UpdateCache(smids, GetSemanticsListKey, server);
        }

        Alert UpdateCache(HashSet<ulong> smids, string semanticsKey, SMCore.Config.Server server)
        {
            // Works on a copy so that removing already cached SMIDs leaves the caller's set
            // untouched; for example, {5, 7} with 5 cached requests only [7].
            var request_smids = smids.ToList();
            var libs = new HashSet<ushort>();
            foreach (var key in UnitSMID.Keys)
            {
                request_smids.Remove(key);
            }
            // When every SMID is already cached, no request is sent and an OK alert is returned.
            if (request_smids.Count > 0)
            {
                foreach (var smid in request_smids)
                    libs.Add(UMKBRequests.IdParser.ExtractLibFromNewBigId(smid));

                var requestSemantics = new RequestSemantics();
                requestSemantics.Key = semanticsKey;
                requestSemantics.SemanticsElement = new SMCore.Semantics.Models.SemanticsElement[]
                {
                    new SMCore.Semantics.Models.SemanticsElement
                    {
                        Libs = libs,
                        Levels = new ushort[1]{ 1901 },
                        Route = 1,
                        SMIDs = request_smids,
                    }
                };
                var response = SMCore.Semantics.Methods.Semantics.Get(requestSemantics, server);

                // On any other code the cache is left unchanged and the service's alert is passed
                // back to the caller.
                if (response.Alert.code == 200)
                {
                    var sConcepts = response.Semantics.Where(sConcept => sConcept.Type == 0);
                    foreach (var sConcept in sConcepts)
                    {
                        Unit unit1 = null;
                        Unit unit2 = null;
                        // Both ends of a record are cached, even one that was not requested, so a
                        // later conversion through it needs no new request.
                        if (!UnitSMID.TryGetValue(sConcept.SMID_A, out unit1))
                        {
                            unit1 = new Unit() { SMID = sConcept.SMID_A };
                            UnitSMID.Add(sConcept.SMID_A, unit1);

                            if (response.Names.TryGetValue(sConcept.SMID_A, out string name))
                            {
                                unit1.Name = name;
                                if (UnitString.TryGetValue(name, out List<Unit> units))
                                    units.Add(unit1);
                                else
                                    UnitString.Add(name, new List<Unit>() { unit1 });
                            }
                        }
                        if (!UnitSMID.TryGetValue(sConcept.SMID_B, out unit2))
                        {
                            unit2 = new Unit() { SMID = sConcept.SMID_B };
                            UnitSMID.Add(sConcept.SMID_B, unit2);

                            if (response.Names.TryGetValue(sConcept.SMID_B, out string name))
                            {
                                unit2.Name = name;
                                if (UnitString.TryGetValue(name, out List<Unit> units))
                                    units.Add(unit2);
                                else
                                    UnitString.Add(name, new List<Unit>() { unit2 });
                            }
                        }
                        // Only records with Value_B exactly 1 and a Value_C become links, and
                        // Value_C is the factor. For example, Route 1 with Value_C 1000 sets
                        // unit1.Derivatives[unit2] and unit2.Antiderivatives[unit1] to 1000. Unit
                        // then multiplies by 1000 from unit1 to unit2 and divides by it the other
                        // way. Any Route other than 1 or 2 adds no link.
                        if (sConcept.Value_B.HasValue && sConcept.Value_B.Value == 1d
                            && sConcept.Value_C.HasValue)
                        {
                            if (sConcept.Route == 1)
                            {
                                // The first factor stored for a pair is kept; later records for
                                // the same pair do not overwrite it.
                                if (!unit1.Derivatives.ContainsKey(unit2))
                                    unit1.Derivatives.Add(unit2, sConcept.Value_C.Value);
                                if (!unit2.Antiderivatives.ContainsKey(unit1))
                                    unit2.Antiderivatives.Add(unit1, sConcept.Value_C.Value);
                            }
                            else if (sConcept.Route == 2)
                            {
                                if (!unit1.Antiderivatives.ContainsKey(unit2))
                                    unit1.Antiderivatives.Add(unit2, sConcept.Value_C.Value);
                                if (!unit2.Derivatives.ContainsKey(unit1))
                                    unit2.Derivatives.Add(unit1, sConcept.Value_C.Value);
                            }
                        }
                    }
                }
                return response.Alert;
            }
            else
                return Alert.OK("OK", "OK");
        }
    }
}
