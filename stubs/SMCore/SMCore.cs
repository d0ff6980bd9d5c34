// Stand-in for SMCore, the maker's client for its semantic service, which no registry here serves.
// It holds only the members that CalvaTo.Units calls. Semantics.Get does the service's work on an
// in-process store of relations and names that the caller fills (Server.Local by default).
using SMCore.Computable.Misc;
using SMCore.Config;
using SMCore.Global.Models;
using SMCore.Semantics.Models;
using SMCore.Semantics.Models.Requests;
using SMCore.Semantics.Models.Responses;
using System.Collections.Generic;
using System.Linq;

namespace SMCore.Global.Models
{
    /// <summary>
    /// The status of a service call; code 200 means success.
    /// </summary>
    public class Alert
    {
        /// <summary>
        /// The status code.
        /// </summary>
        public int code { get; private set; }

        /// <summary>
        /// A short status text.
        /// </summary>
        public string message { get; private set; }

        /// <summary>
        /// A longer explanation.
        /// </summary>
        public string description { get; private set; }

        /// <summary>
        /// Creates an alert with the given code and texts.
        /// </summary>
        public Alert(int code, string message, string description)
        {
            this.code = code;
            this.message = message;
            this.description = description;
        }

        /// <summary>
        /// A success alert (code 200).
        /// </summary>
        public static Alert OK(string message, string description)
        {
            return new Alert(200, message, description);
        }
    }

    /// <summary>
    /// An object of the semantic store, identified by its SMID.
    /// </summary>
    public class ASMObject
    {
        /// <summary>
        /// The big id: library in the top 16 bits, id within the library in the low 48.
        /// </summary>
        public ulong SMID { get; set; }

        /// <summary>
        /// The library the object belongs to.
        /// </summary>
        public ushort Lib => UMKBRequests.IdParser.ExtractLibFromNewBigId(SMID);

        /// <summary>
        /// The id of the object within its library.
        /// </summary>
        public ulong ID => SMID & UMKBRequests.IdParser.IdMask;
    }
}

namespace SMCore.Computable.Misc
{
    /// <summary>
    /// Requests to the knowledge base.
    /// </summary>
    public static class UMKBRequests
    {
        /// <summary>
        /// Reads the parts of a big id.
        /// </summary>
        public static class IdParser
        {
            /// <summary>
            /// The bits of a big id that hold the id within its library.
            /// </summary>
            public const ulong IdMask = (1UL << 48) - 1;

            /// <summary>
            /// The library of a big id: its top 16 bits.
            /// </summary>
            public static ushort ExtractLibFromNewBigId(ulong id)
            {
                return (ushort)(id >> 48);
            }
        }
    }
}

namespace SMCore.Config
{
    /// <summary>
    /// Selects the store that answers semantic requests. default(Server), null, selects Local.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// The in-process store on this machine.
        /// </summary>
        public static Server Local { get; } = new Server();

        /// <summary>
        /// The relations the store holds.
        /// </summary>
        public List<SemanticsConcept> Relations { get; } = new List<SemanticsConcept>();

        /// <summary>
        /// The names of SMIDs.
        /// </summary>
        public Dictionary<ulong, string> Names { get; } = new Dictionary<ulong, string>();
    }
}

namespace SMCore.Semantics.Models
{
    /// <summary>
    /// What one request element asks for: relations of the given levels that touch the SMIDs.
    /// </summary>
    public class SemanticsElement
    {
        /// <summary>
        /// The libraries of the requested SMIDs.
        /// </summary>
        public IEnumerable<ushort> Libs { get; set; }

        /// <summary>
        /// The relation levels asked for.
        /// </summary>
        public IEnumerable<ushort> Levels { get; set; }

        /// <summary>
        /// The route asked for.
        /// </summary>
        public int Route { get; set; }

        /// <summary>
        /// The SMIDs asked for.
        /// </summary>
        public IEnumerable<ulong> SMIDs { get; set; }
    }

    /// <summary>
    /// A relation between two SMIDs. With Value_B 1, one A holds Value_C of B; Route 1 reads the
    /// factor from A to B, Route 2 from B to A.
    /// </summary>
    public class SemanticsConcept
    {
        /// <summary>
        /// The relation level.
        /// </summary>
        public ushort Level { get; set; }

        /// <summary>
        /// The relation type.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// The first end.
        /// </summary>
        public ulong SMID_A { get; set; }

        /// <summary>
        /// The second end.
        /// </summary>
        public ulong SMID_B { get; set; }

        /// <summary>
        /// The amount of the first end.
        /// </summary>
        public double? Value_B { get; set; }

        /// <summary>
        /// The amount of the second end.
        /// </summary>
        public double? Value_C { get; set; }

        /// <summary>
        /// The direction of the factor.
        /// </summary>
        public int Route { get; set; }
    }
}

namespace SMCore.Semantics.Models.Requests
{
    /// <summary>
    /// A request for relations.
    /// </summary>
    public class RequestSemantics
    {
        /// <summary>
        /// The access key.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// What is asked for.
        /// </summary>
        public SemanticsElement[] SemanticsElement { get; set; }
    }
}

namespace SMCore.Semantics.Models.Responses
{
    /// <summary>
    /// The answer to a request for relations.
    /// </summary>
    public class ResponseSemantics
    {
        /// <summary>
        /// The status.
        /// </summary>
        public Alert Alert { get; set; }

        /// <summary>
        /// The relations found.
        /// </summary>
        public List<SemanticsConcept> Semantics { get; } = new List<SemanticsConcept>();

        /// <summary>
        /// The names of the SMIDs in the relations.
        /// </summary>
        public Dictionary<ulong, string> Names { get; } = new Dictionary<ulong, string>();
    }
}

namespace SMCore.Semantics.Methods
{
    /// <summary>
    /// Calls to the semantic service.
    /// </summary>
    public static class Semantics
    {
        /// <summary>
        /// Returns the relations of the requested levels that touch a requested SMID, with the names
        /// of their SMIDs. Refuses a request without a key (401) or for an SMID the store does not
        /// hold (404).
        /// </summary>
        public static ResponseSemantics Get(RequestSemantics request, Server server = null)
        {
            var store = server ?? Server.Local;
            var response = new ResponseSemantics();
            if (string.IsNullOrEmpty(request.Key))
            {
                response.Alert = new Alert(401, "Unauthorized", "The request has no key.");
                return response;
            }
            foreach (var element in request.SemanticsElement)
            {
                var unknown = element.SMIDs.Where(smid => !store.Relations.Any(r => r.SMID_A == smid || r.SMID_B == smid)).ToList();
                if (unknown.Count > 0)
                {
                    response.Alert = new Alert(404, "Not found", $"Unknown SMIDs: {string.Join(", ", unknown)}.");
                    return response;
                }
                foreach (var relation in store.Relations)
                {
                    if (element.Levels.Contains(relation.Level) && !response.Semantics.Contains(relation)
                        && (element.SMIDs.Contains(relation.SMID_A) || element.SMIDs.Contains(relation.SMID_B)))
                    {
                        response.Semantics.Add(relation);
                        foreach (var smid in new[] { relation.SMID_A, relation.SMID_B })
                            if (store.Names.TryGetValue(smid, out string name))
                                response.Names[smid] = name;
                    }
                }
            }
            response.Alert = Alert.OK("OK", $"{response.Semantics.Count} relations.");
            return response;
        }
    }
}
