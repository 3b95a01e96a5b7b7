/*
 * Wraps one result set from either EWS or Microsoft Graph behind a single abstract type, so
 * callers can count results and fetch each one as an AbItem without knowing the backend.
 * TotalCount is the count reported by the server, while Count() is the number of items held here.
 * The indexer builds a new wrapper object for the item at that position on every access. The Graph
 * variant records which collection type its constructor received and uses it to cast back before
 * reading.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Exchange.WebServices.Data;

using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace TeltaLix;
    abstract class AbFindItemsResults {
        abstract internal int TotalCount { get; }
        abstract internal int Count();
        abstract internal AbItem this[int index] { get; }
    }
    class AbFindItemsResultsEWS : AbFindItemsResults {
        override internal int TotalCount {
            get { return find.TotalCount; }
        }

        FindItemsResults<Item> find = null!;

        public AbFindItemsResultsEWS(FindItemsResults<Item> find) {
            this.find = find;
        }
        internal override int Count() {
            return find.Count();
        }

        internal override AbItem this[int index] {
            get {
                // Tests the item type in the order Task, Appointment, Contact and wraps it in the
                // matching EWS class; any other item type throws.
                var item = find.Items[index];
                if (item as Microsoft.Exchange.WebServices.Data.Task != null) {
                    return new AbTaskEWS((Microsoft.Exchange.WebServices.Data.Task) find.Items[index]);
                }
                else if (item as Microsoft.Exchange.WebServices.Data.Appointment != null) {
                    return new AbAppointmentEWS((Microsoft.Exchange.WebServices.Data.Appointment) find.Items[index]);
                }
                else if (item as Microsoft.Exchange.WebServices.Data.Contact != null) {
                    return new AbContactEWS((Microsoft.Exchange.WebServices.Data.Contact) item);
                }
                else throw new NotImplementedException();
            }            
        }
    }
    class AbFindItemsResultsGraph : AbFindItemsResults {
        enum FindType { Contact, Event, Todo }

        FindType findType;

        override internal int TotalCount {
            // A response that carries no OData count reports 0.
            get { return find.OdataCount != null ? (int) find.OdataCount! : 0; }
        }

        /// <summary>
        /// Held as the common base type; each use casts it back to the type recorded in findType.
        /// </summary>
        BaseCollectionPaginationCountResponse find = null!;

        public AbFindItemsResultsGraph(Microsoft.Graph.Models.ContactCollectionResponse find) {
            this.find = find;
            findType = FindType.Contact;
        }
        public AbFindItemsResultsGraph(Microsoft.Graph.Models.EventCollectionResponse find) {
            this.find = find;
            findType = FindType.Event;
        }
        internal override int Count() {
            var retval = 0;
            switch (findType) {
                case FindType.Contact: retval = (find as Microsoft.Graph.Models.ContactCollectionResponse)!.Value!.Count; break;
                case FindType.Event: retval = (find as Microsoft.Graph.Models.EventCollectionResponse)!.Value!.Count; break;
                case FindType.Todo: throw new NotImplementedException();
            }
            return retval;
        }

        internal override AbItem this[int index] {
            get {
                switch (findType) {
                    case FindType.Contact:
                        // Each access builds a new AbContactGraph around the same Contact, so
                        // edits through any of these wrappers change that one object.
                        var c = (find as Microsoft.Graph.Models.ContactCollectionResponse)!.Value![index];
                        return new AbContactGraph(c);
                    case FindType.Event:
                        var e = (find as Microsoft.Graph.Models.EventCollectionResponse)!.Value![index];
                        return new AbAppointmentGraph(e);
                    case FindType.Todo: throw new NotImplementedException();
                    default: throw new NotImplementedException();
                }
            }            
        }
    }
