/*
 * Holds a PcitureEditor and a lazily created task yielding DomainOptions, as plain settable
 * properties without logic.
 */
using System;
using System.Threading.Tasks;

namespace CoreLib
{
    public class DriveFactory
    {
        #region fields

        private PcitureEditor importOperation;

        /// <summary>
        /// The task is created only when Value is first read.
        /// </summary>
        private Lazy<Task<DomainOptions>> importTask;

        #endregion

        #region properties

        public PcitureEditor ImportOperation { get => importOperation; set => importOperation = value; }
        public Lazy<Task<DomainOptions>> ImportTask { get => importTask; set => importTask = value; }

        #endregion

        public DriveFactory()
        {
        }
    }
}
