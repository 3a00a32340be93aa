/*
 * Backs the load-parts operation panel with four flags that bound controls read, each raising
 * PropertyChanged only when its value changes. OnLoaded marks the panel active when the wizard is
 * currently on the load-parts step, and OnOK moves the wizard to the step that confirms loaded
 * parts.
 */
namespace dorvaVia.Controls
{
    public class LoadPartOperationViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// All flags start false until OnLoaded or other code sets the properties.
        /// </summary>
        bool mIsLoadPartsActive = false;
        bool mCanSuggestOrLoadIntoBlank = false;
        bool mSuggestBlankActive = false;
        bool mLoadIntoBlankActive = false;

        public LoadPartOperationViewModel()
        {
        }

        public void OnLoaded()
        {
            Companion.WizardStepManager mgr = Companion.WizardStepManager.Instance;
            // False when no wizard step manager exists or another step is current.
            IsLoadPartsActive = mgr != null && mgr.WizardStep_Current == Companion.WizardStep_LoadParts.Instance;
        }

        public void OnClosing()
        {
        }

        public void OnOK()
        {
            // Needs an existing wizard step manager; this line does not check for null.
            Companion.WizardStepManager.Instance.SetToWizardStep(Companion.WizardStep_LoadParts_OK.ID);
        }

        // ViewModel changed events
        #region INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        public bool IsLoadPartsActive
        {
            get { return mIsLoadPartsActive; }
            set
            {
                // Same-value assignments raise nothing, which avoids needless view refreshes; the
                // three setters below follow the same rule.
                if (mIsLoadPartsActive != value)
                {
                    mIsLoadPartsActive = value;
                    NotifyPropertyChanged("IsLoadPartsActive");
                }
            }
        }

        public bool CanSuggestOrLoadIntoBlank
        {
            get { return mCanSuggestOrLoadIntoBlank; }
            set
            {
                if (mCanSuggestOrLoadIntoBlank != value)
                {
                    mCanSuggestOrLoadIntoBlank = value;
                    NotifyPropertyChanged("CanSuggestOrLoadIntoBlank");
                }
            }
        }

        public bool SuggestBlankActive
        {
            get { return mSuggestBlankActive; }
            set
            {
                if (mSuggestBlankActive != value)
                {
                    mSuggestBlankActive = value;
                    NotifyPropertyChanged("SuggestBlankActive");
                }
            }
        }

        public bool LoadIntoBlankActive
        {
            get { return mLoadIntoBlankActive; }
            set
            {
                if (mLoadIntoBlankActive != value)
                {
                    mLoadIntoBlankActive = value;
                    NotifyPropertyChanged("LoadIntoBlankActive");
                }
            }
        }
        #endregion Properties

        #region Event Handling
        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers, no event is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Event Handling
    }
}
