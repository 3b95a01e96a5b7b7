/*
 * Defines the store-neutral contact model and the small wrapper types that give it dictionary-like
 * email, postal and phone access. The wrappers hold no data of their own. Each read or write goes
 * back to the abstract key-based methods on AbContact, which a store-specific subclass implements.
 * Because of this, a wrapper object obtained earlier still reflects later changes to the contact.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;

namespace TeltaLix
{
  abstract class AbContact : AbItem
  {
    internal AbEmailAddressDictionary EmailAddresses;
    internal AbPhysicalAddressDictionary PhysicalAddresses;
    internal AbPhoneNumberDictionary PhoneNumbers;

    internal abstract AbSensitivity Sensitivity { get; set; }
    internal abstract string Id { get; }

    internal abstract string DisplayName { get; set; }
    internal abstract string GivenName { get; set; }
    internal abstract string MiddleName { get; set; }
    internal abstract string Surname { get; set; }
    internal abstract string Body { get; set; }
    internal abstract string CompanyName { get; set; }
    internal abstract string FileAs { get; set; }
    internal abstract string JobTitle { get; set; }
    internal abstract string CompleteName { get; }
    internal abstract DateTime LastModifiedTime { get; }

    internal abstract int CategoriesCount { get; }
    internal abstract string GetPMCategory(List<string> PMCategories);
    internal abstract void SetPMCategory(List<string> PMCategories, String newClass);
    internal abstract string Mileage { get; set; }

    internal abstract void SetCustomerID(string value);
    internal abstract string GetCustomerID();

    internal abstract bool EmailAddressesContains(AbEmailAddressKey key);
    internal abstract string EmailAddressesGetProperty(AbEmailAddressKey key, string property);
    internal abstract void EmailAddressesSet(AbEmailAddressKey key, string emailAddr);

    internal abstract bool PhysicalAddressesContains(AbPhysicalAddressKey key);
    internal abstract string PhysicalAddressesGetProperty(AbPhysicalAddressKey key, string property);
    internal abstract void PhysicalAddressesSetProperty(AbPhysicalAddressKey key, string property, string newval);

    internal abstract bool PhoneNumbersContains(AbPhoneNumberKey key);
    internal abstract string PhoneNumbersGetProperty(AbPhoneNumberKey key);
    internal abstract void PhoneNumbersSet(AbPhoneNumberKey key, string newval);

    /// <summary>
    /// The dictionaries are created here before any subclass constructor runs, so they exist for
    /// every subclass. They call abstract methods only later, when a caller uses them.
    /// </summary>
    public AbContact()
    {
      this.EmailAddresses = new AbEmailAddressDictionary(this);
      this.PhysicalAddresses = new AbPhysicalAddressDictionary(this);
      this.PhoneNumbers = new AbPhoneNumberDictionary(this);
    }
  }

  class AbEmailAddressDictionary
  {
    private AbContact contact;

    public AbEmailAddressDictionary(AbContact abContact)
    {
      this.contact = abContact;
    }

    internal bool Contains(AbEmailAddressKey key)
    {
      return contact.EmailAddressesContains(key);
    }

    internal AbEmailAddress this[AbEmailAddressKey key]
    {
      get
      {
        // Returns null when the key has no entry; otherwise it returns a bound AbEmailAddress that
        // reads the address again on each access.
        if (contact.EmailAddressesContains(key))
        {
          return new AbEmailAddress(contact, key);
        }
        else
        {
          return null;
        }
      }

      set
      {
        // A null assignment passes null to the subclass. Otherwise only the Address text is passed
        // on, so a plain string assigned through the implicit conversion arrives unchanged.
        if (value == null)
        {
          contact.EmailAddressesSet(key, null);
        }
        else
        {
          contact.EmailAddressesSet(key, value.Address);
        }
      }
    }
  }

  class AbEmailAddress
  {
    private AbContact contact;
    private AbEmailAddressKey key;
    /// <summary>
    /// Used only by the detached form created from a string; the bound form reads through contact
    /// and key instead.
    /// </summary>
    private string address;
    
    public AbEmailAddress(string address)
    {
      this.address = address;
    }

    public AbEmailAddress(AbContact contact, AbEmailAddressKey key)
    {
      this.contact = contact;
      this.key = key;
    }


    public static implicit operator AbEmailAddress(string smtpAddress)
    {
      return new AbEmailAddress(smtpAddress);
    }
    
    public string Address
    {
      get
      {
        // A non-null contact marks the bound form, which asks the subclass for the current
        // "Address" value.
        if (contact != null)
        {
          return contact.EmailAddressesGetProperty(this.key, "Address");
        }
        else
        {
          return address;
        }
      }
    }
  }

  class AbPhysicalAddressDictionary
  {
    private AbContact contact;

    public AbPhysicalAddressDictionary(AbContact abContact)
    {
      this.contact = abContact;
    }

    internal bool Contains(AbPhysicalAddressKey key)
    {
      return contact.PhysicalAddressesContains(key);
    }

    internal AbPhysicalAddress this[AbPhysicalAddressKey key]
    {
      get
      {
        if (contact.PhysicalAddressesContains(key))
        {
          // There is no setter; callers change a postal address through the returned object's
          // properties.
          return new AbPhysicalAddress(contact, key);
        }
        else
        {
          return null;
        }
      }
    }    
  }

  class AbPhysicalAddress
  {
    private AbContact contact;
    private AbPhysicalAddressKey key;

    internal AbPhysicalAddress(AbContact contact, AbPhysicalAddressKey key)
    {
      this.contact = contact;
      this.key = key;
    }

    internal string Street
    {
      get
      {
        // The property name strings must match the names handled by the subclass, which may reject
        // any other name.
        return contact.PhysicalAddressesGetProperty(key, "Street");
      }
      set
      {
        contact.PhysicalAddressesSetProperty(key, "Street", value);
      }
    }

    internal string City
    {
      get
      {
        return contact.PhysicalAddressesGetProperty(key, "City");
      }
      set
      {
        contact.PhysicalAddressesSetProperty(key, "City", value);
      }
    }

    internal string PostalCode
    {
      get
      {
        return contact.PhysicalAddressesGetProperty(key, "PostalCode");
      }
      set
      {
        contact.PhysicalAddressesSetProperty(key, "PostalCode", value);
      }
    }

    internal string State
    {
      get
      {
        return contact.PhysicalAddressesGetProperty(key, "State");
      }
      set
      {
        contact.PhysicalAddressesSetProperty(key, "State", value);
      }
    }
  }

  class AbPhoneNumberDictionary
  {
    private AbContact contact;

    public AbPhoneNumberDictionary(AbContact abContact)
    {
      this.contact = abContact;
    }

    internal bool Contains(AbPhoneNumberKey key)
    {
      return contact.PhoneNumbersContains(key);
    }

    internal string this[AbPhoneNumberKey key]
    {
      get
      {
        // Passes straight through with no Contains check, so a missing key gets whatever the
        // subclass returns for it.
        return contact.PhoneNumbersGetProperty(key);
      }
      set
      {
        contact.PhoneNumbersSet(key, value);
      }
    }
  }

}
