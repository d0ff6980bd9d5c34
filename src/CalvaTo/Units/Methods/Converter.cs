using CalvaTo.Units.Models;
using SMCore.Computable.Misc;
using SMCore.Semantics.Methods;
using SMCore.Semantics.Models;
using SMCore.Semantics.Models.Requests;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalvaTo.Units.Methods
{
    public static class Converter
    {
        /// <summary>
        /// Returns null when both units are known but no conversion chain joins them. Throws if the
        /// cache was never initialised, no key is set, or the service returns no conversion for a
        /// unit.
        /// </summary>
        public static double? Convert(ulong fromUnitSMID, ulong toUnitSMID, double value)
        {
            if (CacheManager.Instance != null)
            {
                // When fromUnitSMID equals toUnitSMID, the set has one element, so one cached unit
                // is enough.
                var request_smids = new HashSet<ulong>() { fromUnitSMID, toUnitSMID };

                var units = CacheManager.Instance.GetUnits(request_smids);
                if (units.Count == request_smids.Count)
                {
                    if (units.TryGetValue(fromUnitSMID, out var fromUnit) && units.TryGetValue(toUnitSMID, out var toUnit))
                    {
                        return toUnit.GetValueFrom(fromUnit, value);
                    }
                    else
                        throw new Exception("No equal elements!");
                }
                else
                {
                    // The GetSemantics key takes precedence. The list key is used only when the
                    // other key is empty.
                    if (!CacheManager.Instance.isEmptyGetSemanticKey)
                    {
                        var alert = CacheManager.Instance.UpdateCacheGetSemantics(request_smids);
                        if (alert.code != 200) throw new Exception("Request alert code is not equal \"200\"!");
                    }
                    else if (!CacheManager.Instance.isEmptyGetSemanticListKey)
                    {
                        var alert = CacheManager.Instance.UpdateCacheGetSemanticList(request_smids);
                        if (alert.code != 200) throw new Exception("Request alert code is not equal \"200\"!");
                    }
                    else
                        throw new Exception("Keys is empty or null!");

                    // Retries after the cache update, once the cache holds both units. A unit that
                    // the service does not return as a conversion is not asked for again.
                    if (CacheManager.Instance.GetUnits(request_smids).Count != request_smids.Count)
                        throw new Exception("Unit is not found!");
                    return Convert(fromUnitSMID, toUnitSMID, value);
                }
            }
            else
                throw new ArgumentNullException(nameof(CacheManager.Instance), "Object is null! Please initialise object.");
        }
    }
}
