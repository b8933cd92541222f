namespace Zalvalin.Basics {
    /// <summary>
    /// BasicSynchronizer. Counts nested entries into a critical section
    /// </summary>
    public class BasicSynchronizer {

        #region Classes

        /// <summary>
        /// Command to execute (to invoke)
        /// </summary>
        public delegate void Script();

        #endregion

        #region Properties

        /// <summary>
        /// Number of levels the critical section has been entered, used for potentially recursive calls of a method
        /// </summary>
        protected int Levels = 0;

        #endregion

        #region Methods

        /// <summary>
        /// Enter critical section
        /// </summary>
        public int Enter() {
            // The section is entered without checking the current level, so nested calls stack up
            // and each needs its own Leave.
            Levels += 1;
            return Levels;
        }

        /// <summary>
        /// Enters the critical section only if it is not entered yet.
        /// If it is already entered, the level remains the same and false is returned.
        /// </summary>
        /// <returns>True if TryEnter attempt succeeds. False if unsuccessful.</returns>
        public bool TryEnter() {
            // When the section is free, Enter returns 1, so this path always succeeds; the level
            // check above is what refuses a nested entry.
            if (Levels > 0) return false;
            return 1 == this.Enter();
        }

        /// <summary>
        /// Leave critical section manually.
        /// If level is already 0, level will remain 0 and nothing happens.
        /// </summary>
        /// <returns>Number of times the critical section is still entered.</returns>
        public int Leave() {
            // The level is clamped at zero, so surplus Leave calls cannot leave a negative count
            // that would hide a later Enter.
            Levels -= 1;
            if(Levels < 0) {
                Levels = 0;
            }

            return Levels;
        }

        /// <summary>
        /// Executes the command only if the critical section is not entered yet.
        /// The execution is wrapped in Enter/Leave.
        /// </summary>
        /// <param name="cmd">Command to execute</param>
        /// <returns>True, if execution was not cancelled.</returns>
        public virtual bool TryExecute(Script cmd) {
            // A call made from inside a running Execute or TryExecute is refused here instead of
            // running recursively.
            if (! this.TryEnter()) return false;
            try {
                cmd();
                return true;
            }
            finally {
                // Leave runs in the finally block so the level drops even when cmd throws.
                Leave();
            }
        }

        /// <summary>
        /// Execute command wrapped in Enter/Leave.
        /// </summary>
        /// <param name="cmd">Command to execute</param>
        public virtual void Execute(Script cmd) {
            // Unlike TryExecute, this always runs cmd, even when the section is already entered.
            Enter();
            try {
                cmd();
            }
            finally {
                Leave();
            }
        }

        /// <summary>
        /// IsBusy condition.
        /// </summary>
        /// <returns></returns>
        public bool IsBusy() {
            return Levels > 0;
        }

        #endregion

    }
}
