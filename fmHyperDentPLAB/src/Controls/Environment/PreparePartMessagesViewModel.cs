/*
 * Keeps a cached, severity-ordered list of messages and height texts for the part currently being
 * prepared, for a bound view. A change of the prepared parts from PrepareObjectGlobals replaces
 * Parts, which moves the per-part subscriptions to field and message events onto the new list. The
 * cache is then dropped and bound properties are notified. Those events drop the cache again or
 * refresh the height texts. The global subscription and the part subscriptions are made together
 * and removed together by OnLoaded/OnUnloaded/OnClosing and by toggling IsShown. Messages and
 * heights are only produced when exactly one part is prepared.
 */
using fmHyperDentWPF.AppLogic;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmWPFApp.LinkItem;
using Sylenix.Dental;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using fmWPFBase.Utilities;
using fmHyperDentWPF.DataBinding;
using fmInterfaceBase.Components;

namespace dorvaVia.Controls
{
    public class PreparePartMessagesViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region attributes
        /// <summary>
        /// Tracks whether the panel is visible, so that setting IsShown to the value it already has
        /// does not subscribe or unsubscribe again.
        /// </summary>
        private bool mIsShown = false;

        private List<NestedPart> mParts         = null;
        /// <summary>
        /// Lazily built cache behind PartMessages; null means it must be rebuilt on the next read.
        /// </summary>
        private ObservableCollection<MessageItemGroupedByParts> mPartMessages   = null;

        #endregion

        #region methods

        public PreparePartMessagesViewModel()
        {
        }

        public void OnLoaded()
        {
            // Removing before adding keeps a single subscription when OnLoaded runs more than
            // once.
            PrepareObjectGlobals.Instance.PartToPrepareChanged -= OnPartToPrepareChanged;
            PrepareObjectGlobals.Instance.PartToPrepareChanged += OnPartToPrepareChanged;

            AttachToPartMessages();
        }

        public void OnUnloaded()
        {
            PrepareObjectGlobals.Instance.PartToPrepareChanged -= OnPartToPrepareChanged;

            DetachFromPartMessages();
        }

        public void OnClosing()
        {
            PrepareObjectGlobals.Instance.PartToPrepareChanged -= OnPartToPrepareChanged;
            DetachFromPartMessages();
        }

		public bool IsShown
		{
			get
			{
				return mIsShown;
			}
			set
			{
                // Subscribing when the value turns true and unsubscribing when it turns false
                // stops a hidden panel from reacting to part or message changes.
                if (mIsShown != value)
                {
				    mIsShown = value;
                    if (mIsShown)
                    {
                        PrepareObjectGlobals.Instance.PartToPrepareChanged -= OnPartToPrepareChanged;
                        PrepareObjectGlobals.Instance.PartToPrepareChanged += OnPartToPrepareChanged;
                        AttachToPartMessages();
                    }
                    else
                    {
                        PrepareObjectGlobals.Instance.PartToPrepareChanged -= OnPartToPrepareChanged;
                        DetachFromPartMessages();
                    }
                }
            }    
        }

        public List<NestedPart> Parts
        {
            get
            {
                return mParts;
            }
            private set
            {
                // Detaching has to happen before the field is replaced, because
                // DetachFromPartMessages walks the current Parts list; done afterwards, the old
                // parts would keep calling into this view model.
                DetachFromPartMessages();

                mParts = value;
                NotifyPropertyChanged(nameof(Parts));

                AttachToPartMessages();

                // Clearing the cache makes the next PartMessages read rebuild from the new parts.
                // Each notified property depends on Parts, so the bound view re-reads all of them.
                mPartMessages = null;
                NotifyPropertyChanged(nameof(PartMessages));
                NotifyPropertyChanged(nameof(HasPartMessages));
                NotifyPropertyChanged(nameof(IsSinglePart));
                NotifyPropertyChanged(nameof(PartHeight));
                NotifyPropertyChanged(nameof(PartHeightInBlank));
		    }
        }

        public bool IsSinglePart
        {
            get
            {
                if (Parts == null)
                {
                    return false;
                }

                // For example, one prepared part gives true; zero or three parts give false, and
                // the message and height properties then come out empty.
                return Parts.Count == 1;
            }
        }

        private void OnPartToPrepareChanged(object sender, List <NestedPart> partsToPrepare)
        {
            if (partsToPrepare != null)
            {
                // Copying the list keeps Parts independent of later changes to the sender's list.
                // A null argument becomes an empty list, so Parts is never null after the first
                // event.
                Parts = new List<NestedPart>(partsToPrepare);
            }
            else
            {
                Parts = new List<NestedPart>(0);
            }
        }

        public string PartHeight
        {
            get
            {
                if (!IsSinglePart)
                {
                    return string.Empty;
                }

                // Parts[0] is safe here because IsSinglePart has just confirmed that the list
                // holds exactly one entry.
                string formattedHeight  = fmUtilities.StringUtil.GetFormattedText((decimal)Parts[0].RequiredHeight, 2);
                string unit             = MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");

                return string.Format("{0} {1}",formattedHeight, unit);       
            }
        }

        public string PartHeightInBlank
        {
            get
            {
                if (!IsSinglePart)
                {
                    return string.Empty;
                }

                // Starts from the part's own required height; GetSuggestedTiltTrafo may overwrite
                // it through the ref parameter with the height the part needs within the blank.
                double partHeight               = Parts[0].RequiredHeight;

                try
                {
                    using (SuggestPartTilt spt = new SuggestPartTilt())
                    {
                        // The machine, fixture and blank come from the check-up scene's command
                        // context. Any of them is null when the scene or its selection is missing,
                        // and the blank settings are then left out.
                        CommandContext? cc      = ModelViewHandler.Instance?.CheckUpSceneView?.CommandContext;
                        Machinetool? machine    = cc?.Machine_Selected();
                        Fixture? fixture        = cc?.Fixture_Selected();
                        Blank? blank            = cc?.GetBlankFromContext();
                        if (blank != null)
                        {
#pragma warning disable CS0168 // Die Variable ist deklariert, wird aber nie verwendet.
                            double scaleZ       = blank.ScalingZ;
#pragma warning restore CS0168 // Die Variable ist deklariert, wird aber nie verwendet.
                            spt.SetSelectedBlankType(blank.Type);
                            spt.SetSelectedScaleInfo(blank.ScalingX, blank.ScalingY, blank.ScalingZ);
                        }

                        spt.SetSelectedFixture(fixture, 0);
                        spt.SetSelectedMachinetool(machine);
                        spt.SetSelectedPart(Parts[0].Part);
                        // Only the adjusted height written back through the ref argument is used;
                        // the suggested transformation itself is not kept.
                        spt.GetSuggestedTiltTrafo(ref partHeight);
                    }


                }
                catch (Exception)
                { 
                }

                // If building the tilt suggestion throws, the exception is swallowed and the
                // unadjusted required height is shown instead.
                string formattedHeight = fmUtilities.StringUtil.GetFormattedText((decimal)partHeight, 2);
                string unit = MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
                return string.Format("{0} {1}", formattedHeight, unit);
            }
        }

        private void AttachToPartMessages()
        {
            if (Parts != null)
            {
                foreach (NestedPart part in Parts)
                {
                    if (part != null)
                    {
                        // Removing before adding keeps one handler per part if this runs again for
                        // the same list, for example from both OnLoaded and IsShown.
                        part.FieldChanged           -= OnFieldChanged;
                        part.FieldChanged           += OnFieldChanged;

                        // A part without an inner Part or Messages still gets the FieldChanged
                        // handler, but message changes from it are not observed.
                        ObjectMessages? msgs        = part?.Part?.Messages;
                        if (msgs != null)
                        {
                            msgs.MessagesChanged    -=OnObjectMessagesChanged;
                            msgs.MessagesChanged    +=OnObjectMessagesChanged;
                        }
                    }
                }
            }
        }

        private void DetachFromPartMessages()
        {
            if (Parts != null)
            {
                foreach (NestedPart part in Parts)
                {
                    if (part != null)
                    {
                        part.FieldChanged           -= OnFieldChanged;

                        ObjectMessages? msgs        = part?.Part?.Messages;
                        if (msgs != null)
                        {
                            msgs.MessagesChanged    -=OnObjectMessagesChanged;
                        }
                    }
                }
            }
        }

        private void OnFieldChanged(object sender, string name)
        {
            // Both sides are lower-cased, so the field name matches without regard to letter case.
            if (name.ToLower() == "RequiredHeight".ToLower())
            {
                // Both height texts derive from RequiredHeight, so both are refreshed.
                NotifyPropertyChanged(nameof(PartHeight));
                NotifyPropertyChanged(nameof(PartHeightInBlank));
            }
        }

        private void OnObjectMessagesChanged(object sender)
        {
            // Drops the cache so that the next PartMessages read collects the messages anew.
            mPartMessages                           = null;
            NotifyPropertyChanged(nameof(PartMessages));
            NotifyPropertyChanged(nameof(HasPartMessages));

            fmWPFApp.Globals myGlobal = Globals.GetInstance() as fmWPFApp.Globals;
            // Also raises the scene-invalid event on the global command context's scene, so the
            // scene is refreshed together with the message list.
            myGlobal?.GetCommandContext()?.Scene?.raise_SceneInvalid();
        }

        public bool HasPartMessages
        {
            get
            {
                // Reading PartMessages builds and caches the collection if needed, so this check
                // can trigger the full rebuild.
                if (PartMessages == null)
                {
                    return false;
                }

                return PartMessages.Count > 0;
            }
        }

        public ObservableCollection<MessageItemGroupedByParts> PartMessages
        {
            get
            {
                if (mPartMessages != null)
                {
                    return mPartMessages;
                }

                ObservableCollection<MessageItemGroupedByParts> messages = new ObservableCollection<MessageItemGroupedByParts>();

                // With zero or several parts the result stays an empty collection, which is still
                // cached and grouped.
                if (Parts != null && Parts.Count == 1)
                {
                    List<MessageItem?> tmp = new List<MessageItem?>();
                    foreach (NestedPart part in Parts)
                    {
                        // Parts marked as deleted contribute no messages.
                        if ((part != null) && !part.IsDeleted()) 
                        {
                            ObjectMessages? msgs    = part?.Part?.Messages;

                            if (msgs != null)
                            {
                                foreach (ObjectMessageItem? item in msgs)
                                {
                                    if (item != null)
                                    {
                                        // Each entry records the part's name and a black colour,
                                        // plus any link items found by the message's ID and text.
                                        tmp.Add(new MessageItemGroupedByParts(item.Severity, item.Message.GetString(), part.Part.Name, System.Drawing.Color.Black, LinkItemManager.Instance?.GetLinkItems(item.ID,item.Message)));
                                    }
                                }
                            }
                        }
                    }

                    // Three passes over the same list put all errors first, then warnings, then
                    // infos, keeping the original order within each severity. Items of any other
                    // severity are left out.
                    foreach (MessageItem? item in tmp)
                    {
                        if (item != null && item.ItemSeverity == MessageSeverity.Error)
                        {
                            messages.Add(item as MessageItemGroupedByParts);
                        }
                    }

                    foreach (MessageItem? item in tmp)
                    {
                        if (item != null && item.ItemSeverity == MessageSeverity.Warning)
                        {
                            messages.Add(item as MessageItemGroupedByParts);
                        }
                    }

                    foreach (MessageItem? item in tmp)
                    {
                        if (item != null && item.ItemSeverity == MessageSeverity.Info)
                        {
                            messages.Add(item as MessageItemGroupedByParts);
                        }
                    }
                }

                // The default view of the collection is grouped by MessageGroup, so a bound list
                // shows the messages under group headers.
                CollectionView? view = CollectionViewSource.GetDefaultView(messages) as CollectionView;
                view?.GroupDescriptions.Add(new PropertyGroupDescription(nameof(MessageItemGroupedByParts.MessageGroup)));
#pragma warning disable CS8601 // Mögliche Nullverweiszuweisung.
                mPartMessages = messages;
#pragma warning restore CS8601 // Mögliche Nullverweiszuweisung.
                return mPartMessages;
            }
        }

        public void OnCopyToClipboard()
        {
            StringBuilder builder = new StringBuilder();

            // copy part messages
            if (PartMessages != null)
            {
                // Groups the cached messages by ItemID, keeping the order in which they appear
                // inside each group.
                Dictionary<string, List<MessageItemGroupedByParts>> messages = new Dictionary<string, List<MessageItemGroupedByParts>>();

                // group messagea  based on its groups
                foreach (MessageItemGroupedByParts item in PartMessages)
                {
                    if (item != null)
                    {
                        List<MessageItemGroupedByParts>? lst;
                        if (messages.TryGetValue(item.ItemID, out lst))
                        {
                            lst.Add(item);
                        }
                        else
                        {
                            lst = new List<MessageItemGroupedByParts>() { item };
                            messages.Add(item.ItemID, lst);
                        }
                    }
                }

                foreach (string groupName in messages.Keys)
                {
                    List<MessageItemGroupedByParts>? msgs = null;
                    // Messages whose ItemID is null or empty are not copied.
                    if (!string.IsNullOrEmpty(groupName) && messages.TryGetValue(groupName, out msgs))
                    {
                        // The translated heading is written again for every group, so two IDs
                        // produce two headings, each followed by its own bullet lines.
                        builder.AppendLine(MultiLanguageUtil.TranslateStringID("Form_Dialog_PartMessages", "Part messages"));

                        if (msgs != null)
                        {
                            foreach (MessageItemGroupedByParts  i in msgs)
                            {
                                if (i != null)
                                {
                                    builder.Append("● ");
                                    builder.AppendLine(i.ItemText);
                                }
                            }
                        }
                    }
                }
            }

            Clipboard.SetText(builder.ToString());
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // Does nothing for a null or empty name, so no event is ever raised without a property
            // name.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
