/*
 * Entity Framework context opened through the connection string named mainEntities, exposing only
 * the bookmark table.
 */
namespace softphone.Entity
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class mainEntities : DbContext
    {
        public mainEntities()
            : base("name=mainEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here blocks code-first model building, so the model must come from the
            // database-first mapping.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<bookmark> bookmark { get; set; }
    }
}
