/*
 * Gives each test instance its own temporary data folder through the KINVEY_DATA_DIR environment
 * variable, with nobody signed in at the start or at the end. It also registers and signs in
 * members on the backend. That variable is process-wide, so the assembly runs tests one at a time.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Caldalor.Core;
using Kinvey.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Caldalor.Tests
{
    /// <summary>Each test starts on an empty data folder with nobody signed in.</summary>
    public abstract class FreshBackend : IDisposable
    {
        /// <summary>
        /// Format N gives 32 hex digits, so each instance gets its own folder.
        /// </summary>
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "caldalor-test-" + Guid.NewGuid().ToString("N"));

        protected FreshBackend()
        {
            Environment.SetEnvironmentVariable("KINVEY_DATA_DIR", DataFolder);
            KinveyFactory.GetUserService().LogOut();
        }

        public virtual void Dispose()
        {
            KinveyFactory.GetUserService().LogOut();
            // A folder that was never created raises DirectoryNotFoundException, a kind of
            // IOException, which is ignored.
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }

        /// <summary>Registers a member the way the app does and leaves them signed in.</summary>
        protected static async Task<Person> Member(string name, int age = 30, double lon = 0, double lat = 0, Action<Person> setUp = null)
        {
            var person = new Person
            {
                Username = name.ToLower() + "@example.com",
                Email = name.ToLower() + "@example.com",
                Password = "secret",
                FirstName = name,
                Birthday = DateTime.Today.AddYears(-age).AddDays(-1),
                Location = new KinveyLocation(new[] { lon, lat }),
                useLocation = true,
                agePrefLow = 18,
                agePrefHigh = 60,
                peopleDistance = 50,
                eventDistance = 50
            };
            // setUp runs before Register, so its changes are saved with the new member.
            if (setUp != null)
                setUp(person);
            await person.Register();
            return person;
        }

        protected static Task<Person> SignIn(Person person)
        {
            return Person.LogInAsync(person.Username, "secret");
        }
    }
}
