using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kinvey.Core;
using System.Linq.Expressions;
using Newtonsoft.Json;

namespace Caldalor.Core
{
    /// <summary>
    /// T must be the deriving type itself, as in Message : WmObject&lt;Message&gt;; otherwise the
    /// "this as T" casts below give null.
    /// </summary>
    public class WmObject<T> : KinveyObject where T : KinveyObject, new()
    {

        public WmObject() : base()
        {
        }

        /// <summary>
        /// Called when KinveyAccessControl is initialized or updated within KinveyRequestBuilder. 
        /// Useful when KinveyAccessControl propegation is defined within entity classes
        /// </summary>
        public void AuthorizationUpdated()
        {
        }

        /// <summary>
        /// Saves this instance to Kinvey
        /// </summary>
        /// <exception cref="KinveyServiceException"></exception>
        public async Task<string> Save()
        {
            // Null when T is not the runtime type of this instance, and the Id assignment below
            // then throws.
            T t = this as T;
            var service = KinveyFactory.GetService<T>();
            var stored = await service.Create(t);

            // The Id assigned by the service is copied back, so a later Update or Destroy on this
            // same instance refers to the stored record.
            t.Id = stored.Id;

            return stored.Id;
        }
        /// <summary>
        /// If an Id was not specified, Kinvey will force a 'Create' statement behind the scenes
        /// Updates this instance in Kinvey 
        /// </summary>
        /// <exception cref="KinveyServiceException"></exception>
        public async Task<string> Update()
        {
            T t = this as T;
            var service = KinveyFactory.GetService<T>();
            var stored = await service.Update(t);

            // Copied back because an update without an Id is stored as a new record with a new Id.
            t.Id = stored.Id;

            return stored.Id;

        }

        /// <summary>
        /// Deletes this instance in Kinvey
        /// </summary>
        /// <exception cref="KinveyServiceException"></exception>
        public async Task<int> Destroy()
        {
            var service = KinveyFactory.GetService<T>();
            // Returns the count the service reports as deleted.
            return await service.Delete(this as T);
            
        }
        /// <summary>
        /// Deletes the instances matching the query condition
        /// </summary>
        /// <exception cref="KinveyServiceException"></exception>
        public static async Task<int> Destroy(KinveyConstraints<T> query)
        {
            var service = KinveyFactory.GetService<T>();
            // The result depends entirely on the query, so a query matching every record deletes
            // them all.
            return await service.Delete(query);
        }


        /// <summary>
        /// Reads the instances from Kinvey. 
        /// </summary>
        /// <exception cref="KinveyServiceException"></exception>
        public static async Task<IEnumerable<T>> All()
        {
            // An empty query and default modifiers read the records the service returns without
            // filtering.
            var query = new KinveyQuery<T>();
            var pagination = new KinveyModifiers<T>();
            return await All(query, pagination);
        }

        /// <summary>
        /// Reads the instances matching the query condition from Kinvey. 
        /// </summary>
        /// <exception cref="KinveyServiceException"></exception>
        public static async Task<IEnumerable<T>> All(KinveyConstraints<T> query)
        {
            var pagination = new KinveyModifiers<T>();
            return await All(query, pagination);
        }

        /// <summary>
        /// Reads the instances matching the pagination condition from Kinvey.
        /// </summary>
        /// <exception cref="KinveyServiceException"></exception>
        public static async Task<IEnumerable<T>> All(KinveyModifiers<T> pagination)
        {
            var query = new KinveyQuery<T>();
            return await All(query, pagination);
        }
        /// <summary>
        /// Reads the instances matching both the query and the pagination condition from Kinvey
        ///  <exception cref="KinveyServiceException"></exception>
        /// </summary>
        public static async Task<IEnumerable<T>> All(KinveyConstraints<T> query, KinveyModifiers<T> pagination)
        {
            var service = KinveyFactory.GetService<T>();
            // Results may be limited to records the current user is allowed to read, such as
            // messages addressed to them.
            return await service.Read(query, pagination);
        }

        /// <summary>
        /// Gets the count of all the instances in Kinvey
        /// </summary>
        /// <exception cref="KinveyServiceException"></exception>
        public static async Task<int> Count()
        {
            // An empty query counts every record the service lets this user see.
            var query = new KinveyQuery<T>();
            return await Count(query);
        }

        /// <summary>
        /// Gets the count of the instances in Kinvey based on query criteria
        /// </summary>
        /// <exception cref="KinveyServiceException"></exception>
        public static async Task<int> Count(KinveyConstraints<T> query)
        {
            var service = KinveyFactory.GetService<T>();
            return await service.Count(query);
        }

        /// <summary>
        /// Reads the specified instance from Kinvey. 
        /// </summary>
        /// <exception cref="KinveyServiceException"></exception>
        public static async Task<T> Read(string id)
        {
            var service = KinveyFactory.GetService<T>();
            // Looks up a single record by its Id.
            return await service.Read(id);
        }
    }
}
