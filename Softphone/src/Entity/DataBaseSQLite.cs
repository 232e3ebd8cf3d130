/*
 * Entity Framework context opened through the connection string named DataBaseSQLite. It exposes
 * image, language, style and user parameter tables.
 */
namespace softphone.Entity
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class DataBaseSQLite : DbContext
    {
        public DataBaseSQLite()
            : base("name=DataBaseSQLite")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here blocks code-first model building, so the model must come from an
            // existing database-first mapping.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<image> image { get; set; }
        public virtual DbSet<language> language { get; set; }
        public virtual DbSet<style> style { get; set; }
        public virtual DbSet<user_param> user_param { get; set; }
    }
}
