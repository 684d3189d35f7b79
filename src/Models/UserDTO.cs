/*
 * Copies a User into flat string properties for the web views and builds a select list of callback
 * numbers from the phone and fax numbers. SetValues fills every property and returns the same
 * instance, so it can follow the parameterless constructor in one expression.
 */
using System.Collections.Specialized;
using System.Web.Mvc;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM;

namespace TrackIt.Application.Web.TrackItWeb.Models
{
    public class UserDTO
    {
        #region Public

        public int Id { get; set; }
        public string FullName { get; set; }
        public string Title { get; set; }
        public string EmployeeId { get; set; }
        public string PhoneNumber { get; set; }
        public string AlternatePhoneNumber { get; set; }
        public string ImagePath { get; set; }
        public string Location { get; set; }
        public string Department { get; set; }
        public string DepartmentNumber { get; set; }
        public string Email { get; set; }

        // UDF Items
        public string UdfText1 { get; set; }
        public string UdfText2 { get; set; }

        public SelectList CallBackNumbers { get; set; }

        public UserDTO()
        {
        }

        public UserDTO(User user)
        {
            this.SetValues(user);
        }

        public UserDTO SetValues(User user)
        {
            this.Id = user.Id;
            this.FullName = user.FullName;
            this.Title = user.Title;
            this.EmployeeId = user.EmployeeId;
            // Each related object may be null, and the matching string property is then null. The
            // alternate phone number is taken from the user's fax.
            this.PhoneNumber = user.Phone != null ? user.Phone.Number : null;
            this.AlternatePhoneNumber = user.Fax != null ? user.Fax.Number : null;
            this.ImagePath = user.ImagePath;
            this.Location = user.Location != null ? user.Location.Name : null;
            this.Department = user.Department != null ? user.Department.Name : null;
            this.DepartmentNumber = user.DepartmentNumber != null ? user.DepartmentNumber.Number : null;
            this.Email = user.Email != null ? user.Email.Address : null;
            // Reads the first two text user defined fields by index, so the Text collection must
            // hold at least two entries. A value that is not a string becomes null.
            this.UdfText1 = user.UserDefinedFields[UserDefinedFieldType.Text][0].Value as string;
            this.UdfText2 = user.UserDefinedFields[UserDefinedFieldType.Text][1].Value as string;

            // Runs last because the list is built from PhoneNumber and AlternatePhoneNumber, which
            // are set above.
            this.CallBackNumbers = this.GenerateCallbackNumberSelectList();

            return this;
        }

        private SelectList GenerateCallbackNumberSelectList()
        {
            // StringDictionary keys are case-insensitive, so a fax number equal to the phone
            // number is listed only once. For phone 100 and fax 100 the list holds one entry, and
            // with both numbers empty it holds none.
            StringDictionary items = new StringDictionary();
            if (!string.IsNullOrEmpty(PhoneNumber))
            {
                items.Add(PhoneNumber, PhoneNumber);
            }
            if (!string.IsNullOrEmpty(AlternatePhoneNumber) && !items.ContainsKey(AlternatePhoneNumber))
            {
                items.Add(AlternatePhoneNumber, AlternatePhoneNumber);
            }
            // Both the value and the text of each item come from the entry's Value, which keeps
            // the number as entered. No item is preselected.
            SelectList list = new SelectList(items, "Value", "Value", null);
            return list;
        }

        #endregion
    }
}
