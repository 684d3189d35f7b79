using System;
using System.Linq;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.DAO.Administration
{
    /// <summary>
    /// Reads users.
    /// </summary>
    public class UserDAO
    {
        private static readonly UserDAO Singleton = new UserDAO();

        public static UserDAO Instance()
        {
            return Singleton;
        }

        /// <summary>
        /// Gets the user with the id; an unknown id throws ObjectNotFoundException.
        /// </summary>
        public User Get(DBSession session, int id)
        {
            var user = session.Get<User>(id);
            if (user == null)
            {
                throw new ObjectNotFoundException("User", id);
            }
            return user;
        }

        /// <summary>
        /// Gets the user with the full name, ignoring case and surrounding blanks; an unknown name
        /// throws ObjectNotFoundException.
        /// </summary>
        public User GetByFullName(DBSession session, string fullName)
        {
            var key = (fullName ?? string.Empty).Trim();
            var user = session.Query<User>().FirstOrDefault(u => string.Equals((u.FullName ?? string.Empty).Trim(), key, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                throw new ObjectNotFoundException("User", 0);
            }
            return user;
        }
    }
}
