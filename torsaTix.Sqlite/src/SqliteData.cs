/*
 * Wraps one async SQLite connection to a file in the given folder and offers generic save, update
 * and load helpers. Each public helper first makes sure the entity's table exists through
 * CreateTableAsync, then queries or writes. When the connection could not be opened, writes return
 * 0 and loads return an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using torsaTix.Model;
using SQLite;

namespace torsaTix.Sqlite
{
    [Preserve(AllMembers = true)]
    public class SqliteData
    {
        readonly SQLiteAsyncConnection _conn;
        /// <summary>
        /// If the connection cannot be created, the exception is only logged and _conn stays null,
        /// which every method below checks.
        /// </summary>
        public SqliteData(string personal)
        {
            try
            {
                _conn = new SQLiteAsyncConnection(Path.Combine(personal, "nebula.sqlite"));
            }
            catch (Exception e) {
                LogUtil.Info(e.ToString());
            }
        }

        /// <summary>
        /// Returns -1 when a row with the same SN and ProductId already exists, otherwise the
        /// insert result.
        /// </summary>
        public async Task<int> SaveIfNotExistAsync<TEntity>(TEntity entity) where TEntity: DeviceEntity, new()
        {
            int ret = -1;
            await CreateTableAsync<TEntity>();
            var res = await LoadAsync<TEntity>(e => e.SN == entity.SN && e.ProductId == entity.ProductId);

            if (res.Count == 0)
            {
                ret = _conn != null ? await _conn.InsertAsync(entity) : 0;
            }
            else
            {
                LogUtil.Info($"{res[0].SN} is alread exists in the table of: {typeof(TEntity)}");
            }
            return ret;
        }

        public async Task<int> UpdateAsync<TEntity>(TEntity entity) where TEntity : DeviceEntity, new()
        {
            await CreateTableAsync<TEntity>();
            return _conn != null ? await _conn.InsertOrReplaceAsync(entity) : 0;
        }

        public async Task<List<TEntity>> LoadAsync<TEntity>(Func<TEntity, bool> predExpr) where TEntity: new()
        {
            await CreateTableAsync<TEntity>();
            // Reads the whole table into memory and filters there, because the predicate is a
            // plain delegate rather than an expression.
            return _conn != null ? (await _conn.Table<TEntity>().ToListAsync()).Where(predExpr).ToList() : (new List<TEntity>());
        }

        public async Task<TEntity> LoadFirstAsync<TEntity>(Func<TEntity, bool> predExpr) where TEntity : new()
        {
            try
            {
                var results = await LoadAsync<TEntity>(predExpr);
                return results.Count > 0 ? results[0] : default(TEntity);
            }
            catch (OverflowException)
            {
                return default(TEntity);
            }
        }

        /// <summary>
        /// Failures are logged and reported as Migrated, the same value returned when there is no
        /// connection.
        /// </summary>
        async Task<CreateTableResult> CreateTableAsync<TEntity>() where TEntity: new()
        {
            CreateTableResult result = CreateTableResult.Migrated;
            try
            {
                result = _conn != null ? await _conn.CreateTableAsync<TEntity>() : result;
            }
            catch(SQLiteException e)
            {
                LogUtil.Info($"{e}");
            }
            return result;
        }
    }
}
