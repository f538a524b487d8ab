using System;
using System.Linq.Expressions;
using System.Reflection;
using LiteDB;
using ServiceStack.Common.Extensions;

namespace Synotec.Mobile.Utils
{
    /// <summary>
    /// Overrides the LiteDB collection name for a POCO class. The default name is the class name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CollectionAttribute : Attribute
    {
        public string Name { get; set; }

        public CollectionAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    ///  Extends LiteDB routines to make the syntax consistent with OrmLite for 
    ///  basic operations 
    /// </summary>
    public static class LiteDbExtensions
    {

        /// <summary>
        ///  Provides the equivalent of OrmLite databases TableName,
        ///  TypeName, by default, but can be over-ridden by the Collection attribute
        /// </summary>
        /// <typeparam name="T">POCO class</typeparam>
        /// <returns>Name of collection (equivalent to table in OrmLite)</returns>
        private static string Name<T>() where T : new()
        {
            var name = typeof(T).GetCustomAttribute<CollectionAttribute>()?.Name;
            // A null or empty Name falls back to the type name, for example Screen.
            return name.IsNullOrEmpty() ? typeof (T).Name : name;
        }

        /// <summary>
        /// Returns a typed collection from an untyped LiteDatabase
        /// </summary>
        /// <typeparam name="T">POCO class</typeparam>
        /// <param name="db">Database to query</param>
        /// <returns>Collection of type T</returns>
        public static ILiteCollection<T> Collection<T>(this LiteDatabase db) where T : new()
        {
            return db.GetCollection<T>(Name<T>());
        }

        /// <summary>
        /// Get by Guid Id
        /// </summary>
        /// <typeparam name="T">POCO class</typeparam>
        /// <param name="db">Database to query</param>
        /// <param name="id">Id (normally Guid) of object to select</param>
        /// <returns>POCO class</returns>
        public static T Get<T>(this LiteDatabase db, object id) where T : new()
        {
            // The id is wrapped in a BsonValue, so it must be a type that BsonValue accepts, such
            // as a Guid, int or string.
            return db.GetCollection<T>(Name<T>()).FindById(new BsonValue(id));
        }

        /// <summary>
        /// Given a POCO, its key POCO properties are used to create (and save) a LiteDB BSonDocument
        /// </summary>
        /// <typeparam name="T">POCO class</typeparam>
        /// <param name="db">Database to save to</param>
        /// <param name="record">POCO class</param>
        /// <returns></returns>
        public static BsonValue Insert<T>(this LiteDatabase db, T record) where T : new()
        {
            return db.GetCollection<T>(Name<T>()).Insert(record);
        }

        /// <summary>
        /// Updates the record corresponding to the LiteDB's bson Id (identical to POCO's _id)
        /// of the POCO as represented in the database
        /// </summary>
        /// <typeparam name="T">POCO class</typeparam>
        /// <param name="db">Database to save to</param>
        /// <param name="record">Updated POCO to save</param>
        /// <returns></returns>
        public static BsonValue Update<T>(this LiteDatabase db, T record) where T : new()
        {
            return db.GetCollection<T>(Name<T>()).Update(record);
        }

        /// <summary>
        /// Deletes the record corresponding to the LiteDB's bson Id (identical to POCO's _id)
        /// of the POCO as represented in the database
        /// </summary>
        /// <typeparam name="T">POCO class</typeparam>
        /// <param name="db">Database to save to</param>
        /// <param name="record">PCO to delete</param>
        /// <returns></returns>
        public static BsonValue Delete<T>(this LiteDatabase db, T record) where T : new()
        {
            // The POCO is mapped to a document so its _id can be read. Only the id is used for the
            // delete, and the other fields are ignored.
            return db.GetCollection<T>(Name<T>()).Delete(BsonMapper.Global.ToDocument(record).RawValue["_id"]);
        }

        /// <summary>
        /// Deletes all records from the database matching part or the record using a LINQ expression
        /// </summary>
        /// <typeparam name="T">POCO class</typeparam>
        /// <param name="db">Database to save to</param>
        /// <param name="predicate">LINQ containing one of the value(s) to match for deletion</param>
        /// <returns></returns>
        public static BsonValue Delete<T>(this LiteDatabase db, Expression<Func<T, bool>> predicate) where T : new()
        {
            // Removes every matching document and returns what LiteDB gives back for the delete.
            return db.GetCollection<T>(Name<T>()).DeleteMany(predicate);
        }

        /// <summary>
        /// Drops entire collection for POCO
        /// </summary>
        /// <typeparam name="T">POCO class</typeparam>
        /// <param name="db">Database to remove Collection from</param>
        /// <returns></returns>
        public static BsonValue DropCollection<T>(this LiteDatabase db) where T : new()
        {
            // The collection name comes from the same Name<T> rule, so it matches the collection
            // that Insert wrote to.
            return db.DropCollection(Name<T>());
        }

  
    }
}
