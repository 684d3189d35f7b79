using TrackIt.Core.BOM;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using Xunit;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// The unit of work and the record locks, on a database of their own.
    /// </summary>
    public class DataAccessTests
    {
        private static readonly SecurityCredentials Ann = new SecurityCredentials(101, "ann", "Ann", 1);
        private static readonly SecurityCredentials Bob = new SecurityCredentials(102, "bob", "Bob", 2);

        static DataAccessTests()
        {
            Assert.NotNull(TestWebRoot.Path);
        }

        [Fact]
        public void SaveChangesWritesBackChangedObjectsAndReferencesLoadAsStoredObjects()
        {
            int boxId;
            var db = DBSession.OpenNew(Ann);
            using (db.Connect())
            {
                var shelf = new Shelf { Name = "A" };
                db.Save(shelf);
                var box = new Box { Label = "first", Shelf = shelf };
                db.Save(box);
                boxId = box.Id;
                box.Label = "changed";
                shelf.Name = "B";
                db.SaveChanges();
            }
            db.Close();

            var other = DBSession.OpenNew(Ann);
            using (other.Connect())
            {
                var box = other.Get<Box>(boxId);
                Assert.Equal("changed", box.Label);
                Assert.Equal("B", box.Shelf.Name);
                Assert.Same(other.Get<Shelf>(box.Shelf.Id), box.Shelf);
                Assert.Null(other.Get<Box>(boxId + 1000));
            }
        }

        [Fact]
        public void LockIsHeldByOneTechnicianUntilReleased()
        {
            var record = new Box { Label = "locked" };
            var annDb = DBSession.OpenNew(Ann);
            var bobDb = DBSession.OpenNew(Bob);
            using (annDb.Connect())
            using (bobDb.Connect())
            {
                annDb.Save(record);
                var bobsCopy = bobDb.Get<Box>(record.Id);

                Assert.True(annDb.Lock(record));
                Assert.False(record.WasAlreadyLockedBySelf);
                Assert.False(bobDb.Lock(bobsCopy));
                Assert.Equal("Ann", bobsCopy.LockedBy);
                Assert.False(bobDb.Unlock(bobsCopy));

                Assert.True(annDb.Lock(record));
                Assert.True(record.WasAlreadyLockedBySelf);
                Assert.True(annDb.Unlock(record));
                Assert.True(bobDb.Lock(bobsCopy));
            }
        }

        public class Shelf : IBOMObject
        {
            public int Id { get; set; }

            public string Name { get; set; }
        }

        public class Box : LockableBOMObject
        {
            public string Label { get; set; }

            public Shelf Shelf { get; set; }
        }
    }
}
