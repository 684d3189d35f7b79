/*
 * Flattens a vendor and the nested parts of its contact information into one level of plain
 * settable properties, copying the values once at construction.
 */
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Application.Web.TrackItWeb.Models
{
  public class VendorDTO
  {
    public int Id { get; set; }
    public string Name { get; set; }
    public string ContactName { get; set; }
    public string EmailAddress { get; set; }
    public string Phone { get; set; }
    public string Fax { get; set; }
    public string AddressLine1 { get; set; }
    public string AddressLine2 { get; set; }
    public string AddressLine3 { get; set; }
    
    public VendorDTO(Vendor vendor)
    {
      Id = vendor.Id;
      Name = vendor.Name;
      // Each of these lines reads through ContactInfo and its nested email, phone, fax and address
      // objects, so the constructor expects all of them to be present.
      ContactName = vendor.ContactInfo.ContactName;
      EmailAddress = vendor.ContactInfo.Email.Address;
      Phone = vendor.ContactInfo.Phone.Number;
      Fax = vendor.ContactInfo.Fax.Number;
      AddressLine1 = vendor.ContactInfo.Address.Line1;
      AddressLine2 = vendor.ContactInfo.Address.Line2;
      AddressLine3 = vendor.ContactInfo.Address.Line3;
    }
  }
}
