/*
 * Serves as the shared base of the trace commands: it keeps the name, description, expected
 * argument count and icons each subclass supplies, and exposes them through read-only properties.
 * ExecuteBatch checks the argument array against the declared count before handing it to the
 * subclass's DoExecuteBatch. CreateBatchArguments asserts the same count on what
 * DoCreateBatchArguments returns. The static ActiveTrace decides which trace editor the commands
 * and the coordinate status bar act on.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.TraceEditor;
using ICommand = PELTELOR.ElreVia.Core.Commands.ICommand;
using PELTELOR.ElreVia.Core.Commands;

namespace PELTELOR.ElreVia.Trace
{
    public abstract class TraceBaseCommand
    {
        #region ctor

        /// <summary>
        /// nArgs is an exact count: ExecuteBatch accepts neither fewer nor more arguments.
        /// </summary>
        public TraceBaseCommand(string stName, string stDesc, int nArgs, Icon icoSmall, Icon icoLarge)
        {
            m_stName = stName;
            m_stDesc = stDesc;
            m_nArgs = nArgs;
            m_icoSmall = icoSmall;
            m_icoLarge = icoLarge;
        }

        #endregion

        #region ICommand Members

        public void AddedToUI()
        {

        }

        public void RemovedFromUI()
        {
            
        }

        public Guid Category => TraceCommandCategory.TypeGuid;

        public string Name => m_stName;

        public string Description => m_stDesc;

        public string ToolTipText => m_stDesc;

        public virtual Icon SmallIcon => m_icoSmall;

        public virtual Icon LargeIcon => m_icoLarge;

        public virtual string[] BatchCommand => new string[0];

        /// <summary>
        /// With nArgs 1, for example, an empty array throws BatchTooFewArgumentsException and two
        /// entries throw BatchTooManyArgumentsException. A valid call is silently skipped when no
        /// frame exists.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }
            if (arguments.Length < m_nArgs)
            {
                throw new BatchTooFewArgumentsException(BatchCommand, arguments.Length, m_nArgs);
            }
            else if (arguments.Length > m_nArgs)
            {
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, m_nArgs);
            }
            if (APEnvironment.Engine.Frame != null)
            {
                DoExecuteBatch(arguments);
            }
        }

        public string[] CreateBatchArguments()
        {
            string[] arguments = DoCreateBatchArguments();
            // Null passes the assert. Otherwise the length must equal the declared count, which is
            // why subclasses return one empty string instead of an empty array when the user
            // cancels.
            System.Diagnostics.Trace.Assert(arguments == null || arguments.Length == m_nArgs);
            return arguments;
        }

        /// <summary>
        /// The default for commands without arguments is an empty array, which matches nArgs 0.
        /// </summary>
        protected virtual string[] DoCreateBatchArguments()
        {
            return new string[0];
        }

        #endregion

        #region protected members

        /// <summary>
        /// Resolves the name relative to the embedded resource prefix, for example
        /// "StretchSmall.ico" becomes PELTELOR.ElreVia.Trace.Resources.StretchSmall.ico.
        /// </summary>
        public static Icon LoadIcon(string stIconName)
        {
            string stIconPath = "PELTELOR.ElreVia.Trace.Resources.";
            return APEnvironment.Engine.ResourceManager.GetIcon(typeof(TraceBaseCommand), stIconPath + stIconName);
        }

        /// <summary>
        /// Resolves in this order: a test override, then null when no frame exists, then the front
        /// editor view if it is a trace editor. Last comes an owner's embeddable editor, taken only
        /// while that owner reports the embeddable editor in front.
        /// </summary>
        public static ITraceEditor ActiveTrace
        {
            get
            {
                // get it from unittest framework
                if (s_ActiveTraceForUnittest != null)
                {
                    return s_ActiveTraceForUnittest;
                }

                var frame = APEnvironment.Engine.Frame;
                if (frame == null)
                {
                    return null;
                }
                var traceInFront = frame.EditorViewInFront as ITraceEditor;
                if (traceInFront != null)
                {
                    return traceInFront;
                }
                // The owner is taken from the front view first, and only otherwise from
                // CH.GetEmbeddableTraceEditorOwnerInFront.
                IEmbeddableTraceEditorOwner owner = frame.EditorViewInFront as IEmbeddableTraceEditorOwner;
                if (owner == null)
                {
                    owner = CH.GetEmbeddableTraceEditorOwnerInFront(false);
                }
                if (owner != null && owner.IsEmbeddableTraceEditorInFront)
                {
                    traceInFront = owner.EmbeddableTraceEditor as ITraceEditor;
                }
                return traceInFront;
            }
            set
            {
                // A non-null value makes the getter return it unconditionally until it is set back
                // to null.
                s_ActiveTraceForUnittest = value;
            }
        }

        #endregion

        #region private stuff

        private readonly string m_stName;
        private readonly string m_stDesc;
        private readonly int m_nArgs;
        private readonly Icon m_icoSmall;
        private readonly Icon m_icoLarge;


        protected abstract void DoExecuteBatch(string[] arguments);

        //implemented for UnitTest, should not be used in product code, desshalb values=null werden nicht getestet
        private static ITraceEditor s_ActiveTraceForUnittest;

        #endregion

    }
}
