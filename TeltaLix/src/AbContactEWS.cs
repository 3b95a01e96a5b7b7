/*
 * Adapts an Exchange Web Services Contact to the AbContact interface by forwarding each property
 * to the wrapped contact. The EWS email, postal and phone dictionaries are reached through
 * key-based methods, which the AbContact wrapper dictionaries call. Ab key and enum values are
 * cast by number to their EWS counterparts. Category handling keeps at most the one chosen
 * category from a caller-supplied list while leaving other categories in place.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TeltaLix
{
  class AbContactEWS : AbContact
  {
    internal Microsoft.Exchange.WebServices.Data.Contact contact;

    public AbContactEWS(Microsoft.Exchange.WebServices.Data.Contact c)
    {
      this.contact = c;
      // Replaces the dictionary made by the base constructor with a new one bound to this same
      // instance.
      this.EmailAddresses = new AbEmailAddressDictionary(this);
    }

    internal override AbSensitivity Sensitivity
    {
      // Numeric casts in both directions, so AbSensitivity must keep the EWS Sensitivity order.
      get => (AbSensitivity)contact.Sensitivity;
      set => contact.Sensitivity = (Sensitivity)value;
    }

    internal override string Id => contact.Id.UniqueId;

    internal override string DisplayName
    {
      get => contact.DisplayName;
      set => contact.DisplayName = value;
    }

    internal override string GivenName
    {
      get => contact.GivenName;
      set => contact.GivenName = value;
    }

    internal override string Surname
    {
      get => contact.Surname;
      set => contact.Surname = value;
    }

    internal override string Body
    {
      // Body may be absent here; the setter stores null for blank text instead of an empty
      // body.
      get => contact.Body?.Text ?? string.Empty;
      set => contact.Body = string.IsNullOrWhiteSpace(value) ? null : new MessageBody(BodyType.Text, value);
    }
    internal override string CompanyName
    {
      get => contact.CompanyName;
      set => contact.CompanyName = value;
    }

    internal override string Mileage
    {
      get => contact.Mileage;
      set => contact.Mileage = value;
    }

    internal override string FileAs
    {
      get => contact.FileAs;
      set => contact.FileAs = value;
    }

    internal override string MiddleName
    {
      get => contact.MiddleName;
      set => contact.MiddleName = value;
    }

    internal override string JobTitle
    {
      get => contact.JobTitle;
      set => contact.JobTitle = value;
    }

    /// <summary>
    /// CompleteName may be absent, which gives null rather than an empty string.
    /// </summary>
    internal override string CompleteName => contact.CompleteName?.ToString();

    internal override DateTime LastModifiedTime => contact.LastModifiedTime;

    internal override void SetCustomerID(string value)
    {
      contact.SetCustomerID(value);
    }

    internal override string GetCustomerID()
    {
      return contact.GetCustomerID();
    }

    internal override bool EmailAddressesContains(AbEmailAddressKey key)
    {
      return contact.EmailAddresses.Contains((EmailAddressKey)key);
    }

    /// <summary>
    /// Returns null when the key has no entry or the property name is not Address, Name or
    /// RoutingType.
    /// </summary>
    internal override string EmailAddressesGetProperty(AbEmailAddressKey key, string property)
    {
      EmailAddress ea;
      if (contact.EmailAddresses.TryGetValue((EmailAddressKey)key, out ea))
      {
        switch (property)
        {
          case "Address":
            return ea.Address;
          case "Name":
            return ea.Name;
          case "RoutingType":
            return ea.RoutingType;
        }
      }
      return null;
    }

    internal override void EmailAddressesSet(AbEmailAddressKey key, string emailAddr)
    {
      contact.EmailAddresses[(EmailAddressKey)key] = emailAddr;
    }

    internal override int CategoriesCount => contact.Categories.Count;

    internal override string GetPMCategory(List<string> PMCategories)
    {
      // Categories are compared after trimming, but the matched category is returned as stored,
      // untrimmed. The first match in the contact's order wins. An empty string means no listed
      // category is set.
      var cat = contact.Categories
              .Where(c => PMCategories.Contains(c.Trim()))
              .FirstOrDefault();
      return cat ?? String.Empty;
    }

    internal override void SetPMCategory(List<string> PMCategories, String newClass)
    {
      var cats = contact.Categories;

      // The matches are copied with ToList so that removing from cats in the loop does not change
      // a collection while it is being enumerated.
      var existingClasses = cats
        .Where(c => PMCategories.Contains(c.Trim()))
        .ToList();

      // Delete all existing "PM" categories.
      foreach (var c in existingClasses)
      {
        var c2 = c.Trim();
        // A blank newClass removes every listed category. Otherwise only the entries that do not
        // trim to newClass are removed.
        if (string.IsNullOrWhiteSpace(newClass) || c2 != newClass)
        {
          cats.Remove(c);
        }
      }

      // Add the new category.
      if (!string.IsNullOrWhiteSpace(newClass) && !cats.Contains(newClass))
      {
        // newClass is added only when it belongs to PMCategories. For example, with cats Gold and
        // VIP, list Gold and Silver, and newClass Silver, Gold is removed, VIP stays, and Silver
        // is added.
        if (PMCategories.Contains(newClass))
        {
          cats.Add(newClass);
        }
      }
    }

    internal override bool PhysicalAddressesContains(AbPhysicalAddressKey key)
    {
      // Always true, so the wrapper dictionary's indexer never returns null for postal addresses.
      return true;
    }

    internal override string PhysicalAddressesGetProperty(AbPhysicalAddressKey key, string property)
    {
      // A missing entry is created empty before reading. Even a get therefore adds the key to the
      // contact.
      if (!contact.PhysicalAddresses.Contains((PhysicalAddressKey)key))
      {
        contact.PhysicalAddresses[(PhysicalAddressKey)key] = new PhysicalAddressEntry();
      }
      PhysicalAddressEntry pae = contact.PhysicalAddresses[(PhysicalAddressKey)key];
      switch (property)
      {
        case "Street":
          return pae.Street;
        case "City":
          return pae.City;
        case "PostalCode":
          return pae.PostalCode;
        case "State":
          return pae.State;
        default:
          // Only the four names handled above are supported; any other property name throws.
          throw new System.NotImplementedException();
      }
    }

    internal override void PhysicalAddressesSetProperty(AbPhysicalAddressKey key, string property, string newval)
    {
      if (!contact.PhysicalAddresses.Contains((PhysicalAddressKey)key))
      {
        contact.PhysicalAddresses[(PhysicalAddressKey)key] = new PhysicalAddressEntry();
      }
      PhysicalAddressEntry pae = contact.PhysicalAddresses[(PhysicalAddressKey)key];
      switch (property)
      {
        case "Street":
          pae.Street = newval;
          break;
        case "City":
          pae.City = newval;
          break;
        case "PostalCode":
          pae.PostalCode = newval;
          break;
        case "State":
          pae.State = newval;
          break;
        default:
          // Any property name other than the four handled above throws NotImplementedException.
          throw new System.NotImplementedException();
      }
    }

    internal override bool PhoneNumbersContains(AbPhoneNumberKey key)
    {
      return contact.PhoneNumbers.Contains((PhoneNumberKey)key);
    }

    internal override string PhoneNumbersGetProperty(AbPhoneNumberKey key)
    {
      // Reads the EWS phone dictionary directly without checking Contains first.
      return contact.PhoneNumbers[(PhoneNumberKey)key];
    }

    internal override void PhoneNumbersSet(AbPhoneNumberKey key, string newval)
    {
      contact.PhoneNumbers[(PhoneNumberKey)key] = newval;
    }
  }
}
