/*
 * Holds the recovery scheduler settings: a cycle value, a minimum disk space, a recovery file
 * extension, a folder name and an id. A new instance starts from the DefaultRecoveryConfig values.
 * The copy constructor, SetConfigData and Clone each copy all five properties from another
 * instance. Strings are copied by reference, which is harmless because strings are immutable.
 */
using System;

namespace HAUtility.Configuration
{
    using System;
    using HAUtility.DataDefinition;

    public class RecoveryConfigurations : ICloneable
    {
        public int		SCHEDULER_CYCLE		{ get; set; }
        public long     MIN_HARD_SPACE      { get; set; }
        public string   RECFILE_EXTENSION   { get; set; }        
        public string   RECVERY_FOLDER_NAME { get; set; }
		public string   RECID				{ get; set; }

		#region [ Constructors... ]
		public RecoveryConfigurations()
        {
            this.SetDefaultConfigData();
        }

        /// <summary>
        /// Unlike the parameterless constructor, a null argument leaves every property at its type
        /// default (0, 0 and three nulls) rather than loading DefaultRecoveryConfig.
        /// </summary>
        public RecoveryConfigurations(RecoveryConfigurations configData)
        {
            if(configData == null)
            {
                return;
            }

            this.SCHEDULER_CYCLE            = configData.SCHEDULER_CYCLE;
            this.MIN_HARD_SPACE             = configData.MIN_HARD_SPACE;
            this.RECFILE_EXTENSION          = configData.RECFILE_EXTENSION;            
            this.RECVERY_FOLDER_NAME        = configData.RECVERY_FOLDER_NAME;
            this.RECID                      = configData.RECID;
        }

        public void SetConfigData(RecoveryConfigurations configData)
        {
            // A null argument is ignored, so the current values stay as they were.
            if(configData == null)
            {
                return;
            }

            this.SCHEDULER_CYCLE            = configData.SCHEDULER_CYCLE;
            this.MIN_HARD_SPACE             = configData.MIN_HARD_SPACE;
            this.RECFILE_EXTENSION          = configData.RECFILE_EXTENSION;            
            this.RECVERY_FOLDER_NAME        = configData.RECVERY_FOLDER_NAME;
            this.RECID                      = configData.RECID;
        }

        /// <summary>
        /// Can be called at any time to discard copied values and return to the defaults.
        /// </summary>
        public void SetDefaultConfigData()
        {
            this.SCHEDULER_CYCLE            = DefaultRecoveryConfig.SCHEDULER_CYCLE;
            this.MIN_HARD_SPACE             = DefaultRecoveryConfig.MIN_HARD_SPACE;
            this.RECFILE_EXTENSION          = DefaultRecoveryConfig.RECFILE_EXTENSION;            
            this.RECVERY_FOLDER_NAME        = DefaultRecoveryConfig.RECVERY_FOLDER_NAME;
            this.RECID                      = DefaultRecoveryConfig.RECID;
        }

        public object Clone()
        {
            // The parameterless constructor first loads the defaults, and each one is then
            // overwritten, so the clone matches this instance in all five properties.
            RecoveryConfigurations clonedObject = new RecoveryConfigurations();
            clonedObject.SCHEDULER_CYCLE            = this.SCHEDULER_CYCLE;
            clonedObject.MIN_HARD_SPACE             = this.MIN_HARD_SPACE;
            clonedObject.RECFILE_EXTENSION          = this.RECFILE_EXTENSION;            
            clonedObject.RECVERY_FOLDER_NAME        = this.RECVERY_FOLDER_NAME;
            clonedObject.RECID                      = this.RECID; 
            return clonedObject;
        }
        #endregion
    }
}
