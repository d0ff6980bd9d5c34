/*
 * Seeds unit relations and names into Server.Local once, then checks Converter.Convert and
 * CacheManager through three steps that must run in order. ByNameOrderer sorts test cases by
 * method name with ordinal comparison, and the class attribute names it by full type and assembly
 * so that Step1 runs before Step2 and Step3. Unit ids pack a library number into the high 16 bits
 * and an id into the low 48.
 */
using CalvaTo.Units.Methods;
using CalvaTo.Units.Models;
using SMCore.Config;
using SMCore.Semantics.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace CalvaTo.FileParsers.Tests
{
    /// <summary>
    /// Runs a class's tests in the order of their names.
    /// </summary>
    public class ByNameOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // Ordinal comparison puts "Step1_" before "Step2_" and "Step3_".
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// CacheManager.Instance is set once per process, so these run in order: before Initialise,
    /// without a key, then with one.
    /// </summary>
    [TestCaseOrderer("CalvaTo.FileParsers.Tests.ByNameOrderer", "CalvaTo.FileParsers.Tests")]
    public class UnitsTests
    {
        /// <summary>
        /// For example, Id(3, 2) is 3 shifted left 48 bits, OR'd with 2; an id of 2^48 or more
        /// would spill into the library bits.
        /// </summary>
        private static ulong Id(ushort lib, ulong id) => ((ulong)lib << 48) | id;

        private static readonly ulong Km = Id(3, 1), M = Id(3, 2), Cm = Id(3, 3), Kg = Id(4, 1), G = Id(4, 2);

        static UnitsTests()
        {
            var store = Server.Local;
            // Value_C is the ratio the tests rely on: 1 km gives 1000 m, and 1 m gives 100 cm.
            store.Relations.Add(new SemanticsConcept { Level = 1901, SMID_A = Km, SMID_B = M, Value_B = 1, Value_C = 1000, Route = 1 });
            store.Relations.Add(new SemanticsConcept { Level = 1901, SMID_A = M, SMID_B = Cm, Value_B = 1, Value_C = 100, Route = 1 });
            // With G as the first unit, 500 g converts to 0.5 kg in Step2.
            store.Relations.Add(new SemanticsConcept { Level = 1901, SMID_A = G, SMID_B = Kg, Value_B = 1, Value_C = 1000, Route = 2 });
            // This relation, marked Type 1, makes converting its unit fail with "Unit is not
            // found!" in Step3.
            store.Relations.Add(new SemanticsConcept { Level = 1901, Type = 1, SMID_A = Id(5, 1), SMID_B = Id(5, 2), Value_B = 1, Value_C = 2, Route = 1 });
            // Cm gets no name.
            store.Names[Km] = "kilometre";
            store.Names[M] = "metre";
            store.Names[Kg] = "kilogram";
        }

        [Fact]
        public void Step1_ConvertNeedsAnInitialisedCacheWithAKey()
        {
            // Before any Initialise call, Convert throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => Converter.Convert(Km, M, 1));
            CacheManager.Initialise();
            Assert.Equal("Keys is empty or null!", Assert.Throws<Exception>(() => Converter.Convert(Km, M, 1)).Message);
        }

        [Fact]
        public void Step2_ConvertFollowsRatiosInEitherDirection()
        {
            CacheManager.Initialise("key");

            Assert.Equal(2000, Converter.Convert(Km, M, 2));
            Assert.Equal(300, Converter.Convert(M, Cm, 3));
            // The reverse direction divides: 250 cm / 100 = 2.5 m.
            Assert.Equal(2.5, Converter.Convert(Cm, M, 250));
            // Two relations chain: 1 × 1000 × 100 = 100000 cm.
            Assert.Equal(100000, Converter.Convert(Km, Cm, 1));
            Assert.Equal(7, Converter.Convert(M, M, 7));
            Assert.Equal(0.5, Converter.Convert(G, Kg, 500));
            // The unit prints as its name, then its library and id.
            Assert.Equal("kilometre [3:1]", CacheManager.Instance.GetUnits(new[] { Km })[Km].ToString());
        }

        [Fact]
        public void Step3_UnknownOrUnlinkedUnitsFail()
        {
            CacheManager.Initialise("key");

            // Library 9 has no relations and gives a request error.
            Assert.Equal("Request alert code is not equal \"200\"!", Assert.Throws<Exception>(() => Converter.Convert(Id(9, 9), M, 1)).Message);
            // Units from unrelated libraries give null rather than throwing.
            Assert.Null(Converter.Convert(Kg, M, 1));
            Assert.Equal("Unit is not found!", Assert.Throws<Exception>(() => Converter.Convert(Id(5, 1), M, 1)).Message);
        }
    }
}
