/*
 * Wraps a Kinvey user account, exposing its id, username and email, and offers static login and
 * list-all operations that go through one user service shared by every instance.
 */
using Kinvey.Core;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;

namespace Caldalor.Core
{
    public class User
    {
        private static IKinveyUserService userService;

        /// <summary>
        /// Runs once before User is first used, so the shared service is set before Login or All
        /// call it.
        /// </summary>
        static User()
        {
            userService = KinveyFactory.GetUserService();
        }

        public KinveyUser KinveyUser { get; private set; }

        public string Id
        {
            get
            {
                return KinveyUser.Id;
            }
        }

        public string Username
        {
            get
            {
                return KinveyUser.Username;
            }
        }

        public string Email
        {
            get
            {
                return KinveyUser.Email;
            }
        }

        /// <summary>
        /// There is no null check here; if ku is null, reading Id, Username or Email throws.
        /// </summary>
        public User(KinveyUser ku)
        {
            this.KinveyUser = ku;
        }

        public static async Task<User> Login(string username, string password)
        {
            var kUser = await userService.LogIn(username, password);
            return new User(kUser);
        }

        /// <summary>
        /// Reads every user from the service and wraps each in a User; an empty read yields an
        /// empty list.
        /// </summary>
        public static async Task<IEnumerable<User>> All()
        {
            var kUsers = await userService.Read();

            var users = new List<User>();

            foreach(var k in kUsers) {
                users.Add(new User(k));
            }

            return users;
        }
    }
}
