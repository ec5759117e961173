using System;

namespace Solrarel.Broadcasting
{
    /// <summary>
    /// This class is responsible for constructing stage objects
    /// </summary>
    public static class StageFactory
    {
        #region Privates 

        /// <summary>
        /// Null until Init runs, so stage creation depends on startup order.
        /// </summary>
        private static Func<IStage> fnCreateStage = null;

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize the stage factory
        /// </summary>
        /// <param name="fnCreateStage">The factory method used to create stages</param>
        public static void Init(Func<IStage> fnCreateStage)
        {
            StageFactory.fnCreateStage = fnCreateStage;
        }

        /// <summary>
        /// Call the factory method to create a new stage
        /// </summary>
        /// <returns>The newly created stage</returns>
        public static IStage CreateNew()
        {
            // Throws NullReferenceException if Init was never called or was given null; each call
            // gets whatever the delegate returns.
            return fnCreateStage();
        }

        #endregion
    }
}
