/*
 * Holds one page of Graph delta results as an AbChangeCollection, built from ready-made
 * AbItemChangeGraph entries and the page's delta or next link. SyncState encodes which link to
 * continue from: the next link while more pages remain, otherwise the delta link for the next sync
 * round.
 */
using TeltaLix;
using Microsoft.Graph;
using Microsoft.Graph.Users.Item.CalendarView.Delta;
using Microsoft.Graph.Users.Item.Calendars.Item.CalendarView;
using Microsoft.Graph.Users.Item.Contacts.Delta;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TeltaLix
{
  internal class AbChangeCollectionGraph : AbChangeCollection
  {
    private string OdataDeltaLink;
    private string OdataNextLink;
    private string deltaToken;
    private string nextToken;
    private List<AbItemChangeGraph> list;

    public AbChangeCollectionGraph(string OdataDeltaLink, string OdataNextLink, List<AbItemChangeGraph> list)
    {
      this.OdataDeltaLink = OdataDeltaLink;
      this.OdataNextLink = OdataNextLink;
      // A non-empty link must contain the token marker, because element [1] of the split is read
      // directly.
      deltaToken = string.IsNullOrEmpty(OdataDeltaLink) ? string.Empty : OdataDeltaLink.Split(new string[] { "$deltatoken=" }, StringSplitOptions.RemoveEmptyEntries)[1];
      nextToken = string.IsNullOrEmpty(OdataNextLink) ? string.Empty : OdataNextLink.Split(new string[] { "$skiptoken=" }, StringSplitOptions.RemoveEmptyEntries)[1];
      this.list = list;
    }

    /// <summary>
    /// Stores the whole link, not only the token, prefixed with "NT:" or "DT:" so a reader can tell
    /// a paging link from a delta link.
    /// </summary>
    public override string SyncState => string.IsNullOrEmpty(OdataNextLink) ? "DT:" + OdataDeltaLink : "NT:" + OdataNextLink;
    public override bool MoreChangesAvailable => !string.IsNullOrEmpty(OdataNextLink);
    public override int Count => list.Count();
    public override AbItemChange this[int index]
    {
      get => list[index];
    }

    public override IEnumerator<AbItemChange> GetEnumerator()
    {
      // The cast works through IEnumerator covariance, because AbItemChangeGraph derives from
      // AbItemChange.
      return (IEnumerator<AbItemChange>)list.GetEnumerator();
    }
  }

  public class AbItemChangeGraph : AbItemChange
  {
    public AbItem _item;
    public AbChangeType ct;

    public AbItemChangeGraph(AbChangeType ct, AbItem item)
    {
      _item = item;
      this.ct = ct;
    }

    public override AbChangeType ChangeType => ct;

    public override AbItem Item => _item;
  }
}
