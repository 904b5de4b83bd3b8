/*
 * Keeps an observable list of one entity type in step with its table, opening a new DBConn for
 * each operation and disposing it when the method returns. LoadFromDB rebuilds the whole list from
 * a read-only query. Add and Remove save first and change the list only once the save returns.
 * Update writes to the database but leaves the list as it is.
 */
using Microsoft.EntityFrameworkCore;
using drarenix.PCList.Database;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace drarenix.PCList.Classes
{
    internal sealed class EntityListManager<TEntity> where TEntity : class
    {
        private readonly ObservableCollection<TEntity> _items;
        /// <summary>
        /// Picks the entity's DbSet out of whichever connection a method has just opened, so every
        /// call works against its own short-lived context.
        /// </summary>
        private readonly Func<DBConn, DbSet<TEntity>> _dbSet;

        public EntityListManager(
            ObservableCollection<TEntity> items,
            Func<DBConn, DbSet<TEntity>> dbSet)
        {
            _items = items;
            _dbSet = dbSet;
        }

        public void LoadFromDB(
            Func<IQueryable<TEntity>,
            IQueryable<TEntity>>? order = null)
        {
            using DBConn db = DBConn.CreateNew();

            // Rows are loaded untracked; Update and Remove later attach them to a fresh context
            // instead.
            IQueryable<TEntity> query = _dbSet(db).AsNoTracking();
            if (order != null)
                query = order(query);

            // Replaces the list, so loading again (e.g. after a restore) leaves one copy of each row.
            _items.Clear();
            foreach (var item in query)
                _items.Add(item);
        }

        public void Add(TEntity entity)
        {
            using DBConn db = DBConn.CreateNew();
            _dbSet(db).Add(entity);
            db.SaveChanges();

            // Reached only if SaveChanges did not throw, so a failed insert never shows in the
            // list.
            _items.Add(entity);
        }

        public void Update(TEntity existing)
        {
            using DBConn db = DBConn.CreateNew();
            // Update marks the whole entity as modified in the new context; the list is untouched,
            // so edits appear there only if this is the same instance the list holds.
            _dbSet(db).Update(existing);
            db.SaveChanges();
        }

        public void Remove(TEntity entity)
        {
            using DBConn db = DBConn.CreateNew();
            // The item leaves the list only after the save, so a failing SaveChanges keeps it in
            // view.
            _dbSet(db).Remove(entity);
            db.SaveChanges();
            _items.Remove(entity);
        }
    }
}
