using fmHyperDentWPF.AppLogic;
using fmWPFApp;
using System;

namespace dorvaVia.Companion
{
    /// <summary>
    /// Base class for wizard steps. The steps shown here are singletons. The manager calls
    /// StepBegin when a step becomes current, and calls StepEnd when the step is replaced while
    /// HasEnded is still false.
    /// </summary>
    public abstract class WizardStep
    {
        // The ID for this step
        public virtual string StepID { get { return String.Empty; } }

        // Returns true if the step can be executed
        public virtual bool CanBeExecuted { get { return true; } }

        // Returns true, if the step executes automatically
        public virtual bool IsAutomated { get { return false; } }

        // Returns true, if the step has no own content and ends as soon as the previous step ends
        public virtual bool StepEndOnPrevious { get { return false; } }

        // Returns true, if operations can be selected in this step or end has the previous step been conencted with a parent operation
        public virtual bool ShowOperations { get { return true; } }

        private bool mWasExecutedBefore = false;
        public bool WasExecutedBefore
        {
            get
            {
                return mWasExecutedBefore;
            }
            set
            {
                mWasExecutedBefore = value;
            }
        }

        private bool mHasEnded = false;
        /// <summary>
        /// Subclasses set this to false in StepBegin and to true on their first StepEnd. Their
        /// StepEnd returns early once it is true, so the end logic runs at most once per begin.
        /// </summary>
        public bool HasEnded
        {
            get
            {
                return mHasEnded;
            }
            set
            {
                mHasEnded = value;
            }
        }

        // Start the step. Must only be called once (and end the step was calling StepEnd)
        public virtual void StepBegin() { }

        // End the step
        public virtual void StepEnd() { }

        // Update the UI
        public virtual void UpdateNeeded() { }

        /// <summary>
        /// This is a snapshot taken by HandleContentWasLoaded, normally at step begin. Nothing here
        /// refreshes it later.
        /// </summary>
        public bool ContentWasLoaded { get; private set; } = false;

        /// <summary>
        /// Sets ContentWasLoaded to true if any blank model in the command context's model has a
        /// blank, or has at least one non-null part. It is false when there is no model or no blank
        /// models. Example: blank models [empty, parts {null, p}] gives true.
        /// </summary>
        protected void HandleContentWasLoaded()
        {
            bool contentLoaded = false;
            var model = Globals.GetInstance()?.GetCommandContext()?.Model;
            if (model != null)
            {
                for (uint i = 0; i < model.CountBlankmodels(); i++)
                {
                    var bmod = model.GetBlankmodelAt(i);
                    if (bmod != null)
                    {
                        if (bmod.GetBlank() != null)
                        {
                            contentLoaded = true;
                            break;
                        }
                        else
                        {
                            var parts = bmod.GetParts();
                            if (parts != null)
                            {
                                for (int j = 0; j < parts.Length; j++)
                                {
                                    if (parts[j] != null)
                                    {
                                        contentLoaded = true;
                                        break;
                                    }
                                }
                                // The break above only leaves the parts loop; this one also leaves
                                // the blank model loop.
                                if (contentLoaded)
                                    break;
                            }
                        }
                    }
                }
            }

            ContentWasLoaded = contentLoaded;
        }

        /// <summary>
        /// Counts blank models that have neither a blank nor any parts entry. It reads the current
        /// scene view's model, not the command context's model. A parts array holding only nulls
        /// still counts as occupied. Example: [has blank, parts {null}, nothing] gives 1.
        /// </summary>
        protected uint FreeBlankSlots
        {
            get
            {
                uint retValue = 0u;

                var view = ModelViewHandler.Instance?.CurrentSceneView;
                var model = view?.ModelView?.Model;
                // Count the free blank models
                if (model != null)
                {
                    for (uint i = 0; i < model.CountBlankmodels(); i++)
                    {
                        var bmod = model.GetBlankmodelAt(i);
                        if (bmod != null)
                        {
                            if (bmod.GetBlank() == null)
                            {
                                var parts = bmod.GetParts();
                                if (parts == null || parts.Length == 0)
                                {
                                    retValue++;
                                }
                            }
                        }
                    }
                }

                return retValue;
            }
        }
    }
}
