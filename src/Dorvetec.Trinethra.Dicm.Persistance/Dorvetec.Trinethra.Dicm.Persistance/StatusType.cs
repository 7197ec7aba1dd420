/*
 * Lookup entity giving a key and description to a status id. Spooler refers to it through three
 * separate relations, one for each collection here.
 */
using System;
using System.Collections.Generic;

namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public partial class StatusType
    {
        /// <summary>
        /// Each collection starts empty, so a new StatusType never exposes a null collection.
        /// </summary>
        public StatusType()
        {
            this.Spoolers = new HashSet<Spooler>();
            this.Spoolers1 = new HashSet<Spooler>();
            this.Spoolers2 = new HashSet<Spooler>();
        }

        public int StatusTypeID { get; set; }
        public string KEY { get; set; }
        public string DESC { get; set; }
        public System.DateTime DateCreated { get; set; }
        public System.DateTime DateUpdated { get; set; }
    
        public virtual ICollection<Spooler> Spoolers { get; set; }
        public virtual ICollection<Spooler> Spoolers1 { get; set; }
        public virtual ICollection<Spooler> Spoolers2 { get; set; }
    }
}
