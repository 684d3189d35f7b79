using System;
using System.Linq;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.DAO.Administration
{
    /// <summary>
    /// Reads vendors.
    /// </summary>
    public class VendorDAO
    {
        private static readonly VendorDAO Singleton = new VendorDAO();

        public static VendorDAO Instance()
        {
            return Singleton;
        }

        /// <summary>
        /// Gets the vendor with the name, ignoring case and surrounding blanks; an unknown name
        /// throws <see cref="ObjectNotFoundException"/>, which callers catch to go on without one.
        /// </summary>
        public Vendor Get(DBSession session, string name)
        {
            var key = (name ?? string.Empty).Trim();
            var vendor = session.Query<Vendor>().FirstOrDefault(v => string.Equals((v.Name ?? string.Empty).Trim(), key, StringComparison.OrdinalIgnoreCase));
            if (vendor == null)
            {
                throw new ObjectNotFoundException("Vendor", key);
            }
            return vendor;
        }
    }
}
