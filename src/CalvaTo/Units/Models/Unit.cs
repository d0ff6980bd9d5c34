using CalvaTo.Units.Models;
using SMCore.Global.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalvaTo.Units.Models
{
    /// <summary>
    /// A node in the conversion graph. Derivatives hold factors to multiply by when moving to the
    /// key unit. Antiderivatives hold factors to divide by.
    /// </summary>
    public class Unit : ASMObject
    {
        public string Name { get; set; }


        public override string ToString()
        {
            return $"{Name} [{Lib}:{ID}]";
        }

        //Метод ищещ кэифициен преобразоавния от одной величины в другую
        private double? GetUnitRatioTo(Unit toUnit, List<Unit> path = null)
        {
            // One path list is shared across the whole search. Units reached in a failed branch
            // stay in it and are not tried again from other branches.
            if (path == null)
                path = new List<Unit>() { this };
            else
                path.Add(this);

            //Если можно перейти в выходную единицу величины
            if (Derivatives.TryGetValue(toUnit, out var value))
                return 1 * value;
            //В обратном направлении:
            else if (Antiderivatives.TryGetValue(toUnit, out value))
                return 1 / value;
            else
            {
                //Ищем с помощью прямых переходов. с проверкой на избежание циклов
                foreach (var derivative in Derivatives.Keys)
                {
                    // Search is depth-first and returns the first chain found, not the shortest
                    // one. Direct links are tried before inverse ones.
                    if (path.Contains(derivative))
                        continue;
                    else
                    {
                        // Factors along the chain multiply. If A→B is 1000 and B→C is 10, then A→C
                        // is 10000.
                        var tValue = derivative.GetUnitRatioTo(toUnit, path);
                        if (tValue.HasValue)
                            return 1 * Derivatives[derivative] * tValue;
                    }
                }
                //Ищем с помощью обратных переходов. с проверкой на избежание циклов
                foreach (var derivative in Antiderivatives.Keys)
                {
                    if (path.Contains(derivative))
                        continue;
                    else
                    {
                        var tValue = derivative.GetUnitRatioTo(toUnit, path);
                        if (tValue.HasValue)
                            return 1 / Antiderivatives[derivative] * tValue;
                    }
                }

                //Если пути не нашлось
                return null;
            }
        }

        //Метод ищещ кэифициен преобразоавния из одной величины в другую
        private double? GetUnitRatioFrom(Unit fromUnit, List<Unit> path = null)
        {
            // This mirrors GetUnitRatioTo with the directions swapped. It gives the factor that
            // turns a value in fromUnit into this unit.
            if (path == null)
                path = new List<Unit>() { this };
            else
                path.Add(this);

            //Если можно перейти в выходную единицу величины
            if (Derivatives.TryGetValue(fromUnit, out var value))
                return 1 / value;
            //В обратном направлении:
            else if (Antiderivatives.TryGetValue(fromUnit, out value))
                return 1 * value;
            else
            {
                //Ищем с помощью прямых переходов. с проверкой на избежание циклов
                foreach (var derivative in Derivatives.Keys)
                {
                    if (path.Contains(derivative))
                        continue;
                    else
                    {
                        var tValue = derivative.GetUnitRatioFrom(fromUnit, path);
                        if (tValue.HasValue)
                            return 1 / Derivatives[derivative] * tValue;
                    }
                }
                //Ищем с помощью обратных переходов. с проверкой на избежание циклов
                foreach (var derivative in Antiderivatives.Keys)
                {
                    if (path.Contains(derivative))
                        continue;
                    else
                    {
                        var tValue = derivative.GetUnitRatioFrom(fromUnit, path);
                        if (tValue.HasValue)
                            return 1 * Antiderivatives[derivative] * tValue;
                    }
                }

                //Если пути не нашлось
                return null;
            }
        }

        /// <summary>
        /// Returns null when no chain links the two units; multiplying a null ratio keeps the
        /// result null.
        /// </summary>
        public double? GetValueTo(Unit toUnit, double value)
        {
            return GetUnitRatioTo(toUnit) * value;
        }

        public double? GetValueFrom(Unit fromUnit, double value)
        {
            return GetUnitRatioFrom(fromUnit) * value;
        }

        /// <summary>
        /// Keys are Unit objects, so lookups depend on Unit's equality as defined on ASMObject or
        /// by reference.
        /// </summary>
        public Dictionary<Unit, double> Derivatives { get; set; } = new Dictionary<Unit, double>();
        public Dictionary<Unit, double> Antiderivatives { get; set; } = new Dictionary<Unit, double>();
    }
}
