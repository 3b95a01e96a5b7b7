/*
 * Defines a store-neutral view of one batch of sync changes: the changed items, a SyncState string
 * to resume from, and a flag for further batches. The EWS classes wrap an EWS ChangeCollection and
 * turn each raw change into an AbItemChange whose Item is the matching Ab wrapper for the item's
 * runtime type.
 */
using Microsoft.Exchange.WebServices.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TeltaLix
{
  public abstract class AbChangeCollection : IEnumerable<AbItemChange>
  {
    public abstract string SyncState { get; }
    public abstract bool MoreChangesAvailable { get; }
    public abstract int Count { get; }
    public abstract AbItemChange this[int index] {get;}
    
    public abstract IEnumerator<AbItemChange> GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }

  public abstract class AbItemChange
  {
    public abstract AbChangeType ChangeType { get; }
    public abstract AbItem Item { get; }
  }

  public class AbChangeCollectionEWS : AbChangeCollection
  {
    ChangeCollection <ItemChange> icc;

    public AbChangeCollectionEWS(ChangeCollection<ItemChange> icc)
    {
      this.icc = icc;
    }

    public override string SyncState => icc.SyncState;
    public override bool MoreChangesAvailable => icc.MoreChangesAvailable;
    public override int Count => icc.Count;
    public override AbItemChange this[int index]
    {
      get
      {
        // A new AbItemChangeEWS is made on each indexer read and each enumeration, so repeated
        // reads of the same change give different objects.
        Microsoft.Exchange.WebServices.Data.ItemChange ic = icc[index];
        if (ic == null)
          return null;
        return new AbItemChangeEWS(ic);
      }
    }

    public override IEnumerator<AbItemChange> GetEnumerator()
    {
      foreach(ItemChange ic in icc)
      {
        yield return new AbItemChangeEWS(ic);
      }
    }
  }

  public class AbItemChangeEWS : AbItemChange
  {
    public Microsoft.Exchange.WebServices.Data.ItemChange ic;

    public AbItemChangeEWS(Microsoft.Exchange.WebServices.Data.ItemChange ic)
    {
      this.ic = ic;
    }

    /// <summary>
    /// Cast by number, so AbChangeType must keep the EWS ChangeType order.
    /// </summary>
    public override AbChangeType ChangeType => (AbChangeType)ic.ChangeType;

    public override AbItem Item
    {
      get
      {
        // Dispatches on the runtime type of the EWS item. Any type other than Contact, Task or
        // Appointment yields null, the same as a change with no item.
        if (ic.Item == null)
        {
          return null;
        }
        else if (ic.Item is Contact)
        {
          var c = ic.Item as Contact ;
          return (ic.Item == null) ? null : new AbContactEWS(c);
        }
        else if (ic.Item is Microsoft.Exchange.WebServices.Data.Task)
        {
          var c = ic.Item as Microsoft.Exchange.WebServices.Data.Task;
          return (ic.Item == null) ? null : new AbTaskEWS(c);
        }
        else if (ic.Item is Microsoft.Exchange.WebServices.Data.Appointment)
        {
          var c = ic.Item as Microsoft.Exchange.WebServices.Data.Appointment;
          return (ic.Item == null) ? null : new AbAppointmentEWS(c);
        }
        return null;
      }
    }
  }
}
