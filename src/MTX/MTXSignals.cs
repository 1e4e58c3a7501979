/*
 * Holds two shared static Signal instances, created once when the class is first used, so every
 * caller reading a property gets the same signal to post to or listen on.
 */
namespace MTX
{
    using strange.extensions.signal.impl;

    public static class MTXSignals
    {
        private static Signal _showRestoreProgress = new Signal();
        public static Signal ShowRestoreProgress
        {
            get
            {
                return _showRestoreProgress;
            }
        }

        private static Signal _updateCustomizeable = new Signal();
        public static Signal UpdateCustomizeable
        {
            get
            {
                return _updateCustomizeable;
            }
        }
    }
} //MTX
