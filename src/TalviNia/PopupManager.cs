/*
 * Queues popup and overlay requests for display code to take one at a time, keeps a short history
 * of shown popups, and relays popup button clicks to subscribers. One instance lives in a static
 * field: Create makes it, Instance returns it, Destroy drops it. Initialize must follow Create,
 * since it builds the lists the request, removal, clear and history methods use. RequestPopup
 * sends each PopupInfo to the popup or overlay queue by its isOverlay flag; GetPopup and
 * GetOverlay take from the front, and GetPopup also records popups marked for history.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Rules;

using System;

namespace TalviNia
{

    public class PopupManager
    {
        #region Static Members

        private static PopupManager m_instance = null;

        /// <summary>
        /// Lets callers test for the instance without the error that Instance reports.
        /// </summary>
        public static bool Exists
        {
            get
            {
                return m_instance != null;
            }
        }

        public static PopupManager Instance
        {
            get
            {
                // The error callback is raised but null is still returned, so callers must check
                // Exists or call Create first.
                if( m_instance == null )
                {
                    RulesManager.Instance().callbacks.Error( "<!> No " + typeof( PopupManager ).ToString() + " was created! Please call " + typeof( PopupManager ).ToString() + ".Create()" );
                }
                return m_instance;
            }
        }

        public static void Create()
        {
            // Repeated calls keep the existing instance and its queues.
            if( m_instance == null )
            {
                m_instance = new PopupManager();
            }
        }

        public static void Destroy()
        {
            // A later Create builds a new instance whose lists stay null until Initialize runs
            // again.
            m_instance = null;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Keys read by the Hashtable constructor of PopupInfo; each maps to the field of matching
        /// meaning.
        /// </summary>
        public const string POPUPINFO_NAME = "pi_name";
        public const string POPUPINFO_TITLE = "pi_title";
        public const string POPUPINFO_DESCRIPTION = "pi_description";
        public const string POPUPINFO_EXTRAINFO = "pi_extraInfo";
        public const string POPUPINFO_LOC_ID = "pi_locTitleId";
        public const string POPUPINFO_WIDTH = "pi_width";
        public const string POPUPINFO_PAGELENGTH = "pi_pageLength";
        public const string POPUPINFO_TYPETEXT = "pi_typeText";
        public const string POPUPINFO_TRACK_HISTORY = "pi_trackHistory";
        public const string POPUPINFO_IS_OVERLAY = "pi_isOverlay";
        public const string POPUPINFO_LIFETIME = "pi_lifetime";
        public const string POPUPINFO_DELAY_TIME = "pi_delay";
        public const string POPUPINFO_SFX_NAME = "pi_sfxName";
        public const string POPUPINFO_ENABLED_BUTTONS = "pi_enabledButtons";
        public const string POPUPINFO_ICON = "pi_icon";
        public const string POPUPINFO_POPUP_DEF = "pi_popupDefinition";
        public const string POPUPINFO_SCALE = "pi_scale";

        #endregion

        #region Members

        /// <summary>
        /// popupList and overlayList are pending requests in arrival order, and popupHistoryList
        /// holds recent tracked popups, oldest first; all three are null until Initialize.
        /// </summary>
        List<PopupInfo> popupList;
        List<PopupInfo> popupHistoryList;
        List<PopupInfo> overlayList;

        /// <summary>
        /// Number of tracked popups kept in history; GetPopup drops the oldest once the count
        /// exceeds it, so 0 or less keeps none.
        /// </summary>
        public int maxHistory = 1;

        #endregion

        #region Subclasses

        public enum ButtonsEnabled
        {
            /// <summary>
            /// Values are cast straight from an int in the Hashtable constructor, so any int is
            /// accepted, including ones outside these three names.
            /// </summary>
            NONE = 0x00,
            OK_CANCEL = 0x01,
            CLOSE = 0x02
        }

        public class PopupInfo
        {
            #region Public Members

            public string name;

            public string title;
            public string description;
            public string extraInfo;
            public string locTitleId;
            public int width;
            public int pageLength;
            public bool typeText;
            public bool trackHistory;
            public bool isOverlay;
            public float lifetime;
            public float delaytime;
            public string sfxName;
            public ButtonsEnabled enabledButtons;
            public string icon;
            public Rules.Popup popupDefinition;
            public float scale;
            #endregion

            #region Constructor
            /// <summary>
            /// icon defaults to null here but to an empty string in the Hashtable constructor;
            /// scale -1 is the default in both.
            /// </summary>
            public PopupInfo(string name, string title, string description, string extraInfo, int width, int pageLength, bool typeText, bool trackHistory, bool isOverlay, float lifetime, float delaytime, string sfxName, string locId, ButtonsEnabled buttons, string icon = null, Rules.Popup popupDef = null, float scale = -1.0f )
            {
                this.name = name;

                this.title = title;
                this.description = description;
                this.extraInfo = extraInfo;
                this.width = width;
                this.pageLength = pageLength;
                this.typeText = typeText;
                this.trackHistory = trackHistory;
                this.isOverlay = isOverlay;
                this.lifetime = lifetime;
                this.delaytime = delaytime;
                this.sfxName = sfxName;
                this.locTitleId = locId;
                this.enabledButtons = buttons;
                this.icon = icon;
                this.popupDefinition = popupDef;
                this.scale = scale;
            }

            /// <summary>
            /// Missing keys get defaults: empty strings, -1 for width, pageLength and scale, 1.0
            /// for lifetime, 0 for delay, false for flags, NONE for buttons and null for the
            /// definition. A null table sets nothing, so every field keeps its type default, giving
            /// lifetime 0 and scale 0 rather than 1 and -1.
            /// </summary>
            public PopupInfo( Hashtable data )
            {
                if( data != null )
                {
                    if( data.ContainsKey( POPUPINFO_NAME ) )
                    {
                        // as string yields null when the stored value is not a string, instead of
                        // throwing.
                        name = data[POPUPINFO_NAME] as string;
                    }
                    else
                    {
                        name = string.Empty;
                    }

                    if( data.ContainsKey( POPUPINFO_TITLE ) )
                    {
                        title = data[POPUPINFO_TITLE] as string;
                    }
                    else
                    {
                        title = string.Empty;
                    }

                    if( data.ContainsKey( POPUPINFO_DESCRIPTION ) )
                    {
                        description = data[POPUPINFO_DESCRIPTION] as string;
                    }
                    else
                    {
                        description = string.Empty;
                    }

                    if( data.ContainsKey( POPUPINFO_EXTRAINFO ) )
                    {
                        extraInfo = data[POPUPINFO_EXTRAINFO] as string;
                    }
                    else
                    {
                        extraInfo = string.Empty;
                    }

                    if( data.ContainsKey( POPUPINFO_LOC_ID ) )
                    {
                        locTitleId = data[POPUPINFO_LOC_ID] as string;
                    }
                    else
                    {
                        locTitleId = string.Empty;
                    }

                    if( data.ContainsKey( POPUPINFO_WIDTH ) )
                    {
                        // Value casts unbox exactly: a boxed long or double stored under this key
                        // throws InvalidCastException, and the same holds for the bool and float
                        // keys below.
                        width = (int)data[POPUPINFO_WIDTH];
                    }
                    else
                    {
                        width = -1;
                    }

                    if( data.ContainsKey( POPUPINFO_PAGELENGTH ) )
                    {
                        pageLength = (int)data[POPUPINFO_PAGELENGTH];
                    }
                    else
                    {
                        pageLength = -1;
                    }

                    if( data.ContainsKey( POPUPINFO_TYPETEXT ) )
                    {
                        typeText = (bool)data[POPUPINFO_TYPETEXT];
                    }
                    else
                    {
                        typeText = false;
                    }

                    if( data.ContainsKey( POPUPINFO_TRACK_HISTORY ) )
                    {
                        trackHistory = (bool)data[POPUPINFO_TRACK_HISTORY];
                    }
                    else
                    {
                        trackHistory = false;
                    }

                    if( data.ContainsKey( POPUPINFO_IS_OVERLAY ) )
                    {
                        isOverlay = (bool)data[POPUPINFO_IS_OVERLAY];
                    }
                    else
                    {
                        isOverlay = false;
                    }

                    if( data.ContainsKey( POPUPINFO_LIFETIME ) )
                    {
                        lifetime = (float)data[POPUPINFO_LIFETIME];
                    }
                    else
                    {
                        lifetime = 1.0f;
                    }

                    if( data.ContainsKey( POPUPINFO_DELAY_TIME ) )
                    {
                        delaytime = (float)data[POPUPINFO_DELAY_TIME];
                    }
                    else
                    {
                        delaytime = 0.0f;
                    }

                    if( data.ContainsKey( POPUPINFO_SFX_NAME ) )
                    {
                        sfxName = data[POPUPINFO_SFX_NAME] as string;
                    }
                    else
                    {
                        sfxName = string.Empty;
                    }

                    if( data.ContainsKey( POPUPINFO_ENABLED_BUTTONS ) )
                    {
                        // Stored as an int, then converted to the enum, e.g. 2 becomes CLOSE.
                        enabledButtons = (ButtonsEnabled)((int)data[POPUPINFO_ENABLED_BUTTONS]);
                    }
                    else
                    {
                        enabledButtons = ButtonsEnabled.NONE;
                    }

                    if( data.ContainsKey( POPUPINFO_ICON ) )
                    {
                        icon = data[POPUPINFO_ICON] as string;
                    }
                    else
                    {
                        icon = string.Empty;
                    }

                    if( data.ContainsKey( POPUPINFO_POPUP_DEF ) )
                    {
                        popupDefinition = data[POPUPINFO_POPUP_DEF] as Rules.Popup;
                    }
                    else
                    {
                        popupDefinition = null;
                    }

                    if( data.ContainsKey( POPUPINFO_SCALE ) )
                    {
                        scale = (float)data[POPUPINFO_SCALE];
                    }
                    else
                    {
                        scale = -1.0f;
                    }
                }
            }

            #endregion
        }


        #endregion

        #region Events

        /// <summary>
        /// Raised only through the Fire methods below; subscribers remain until removed or
        /// ClearAllButtonEvent runs.
        /// </summary>
        public event System.Action okButtonClicked;
        public event System.Action closeButtonClicked;
        public event System.Action cancelButtonClicked;

        #endregion

        #region Methods

        /// <summary>
        /// Creates empty queues and history; calling it again discards all pending requests and
        /// history.
        /// </summary>
        public void Initialize()
        {
            popupList = new List<PopupInfo>();
            popupHistoryList = new List<PopupInfo>();
            overlayList = new List<PopupInfo>();
        }

        /// <summary>
        /// Returns the oldest pending popup, or null when none is queued or Initialize has not run.
        /// With maxHistory 1 and history [A], taking tracked popup B makes [A, B], then A is
        /// dropped, leaving [B]; an untracked popup leaves history unchanged.
        /// </summary>
        public PopupInfo GetPopup()
        {
            PopupInfo pendingPopup = null;
            if( popupList != null && popupList.Count > 0 )
            {
                pendingPopup = popupList.ElementAt( 0 );
                popupList.RemoveAt( 0 );
                if( pendingPopup.trackHistory )
                {
                    popupHistoryList.Add( pendingPopup );
                    if( popupHistoryList.Count > maxHistory )
                    {
                        popupHistoryList.RemoveAt( 0 );
                    }
                }
            }

            return pendingPopup;
        }

        /// <summary>
        /// Takes the oldest overlay without recording history, since only GetPopup feeds the
        /// history list.
        /// </summary>
        public PopupInfo GetOverlay()
        {
            PopupInfo info = null;

            if( overlayList != null && overlayList.Count > 0 )
            {
                info = overlayList.ElementAt( 0 );
                overlayList.RemoveAt( 0 );
            }

            return info;
        }

        public bool HasHistory()
        {
            return popupHistoryList.Count > 0;
        }

        public PopupInfo GetPopupHistory( int index )
        {
            // Index 0 is the newest entry: with 3 entries, index 0 reads position 2 and index 2
            // reads position 0, while index 3 gives -1 and returns null. A negative index gives a
            // position past the end, and the List indexer throws ArgumentOutOfRangeException.
            int histIndex = popupHistoryList.Count - 1 - index;
            PopupInfo popInfo = null;

            if( histIndex >= 0 )
            {
                popInfo = popupHistoryList[histIndex];
            }

            return popInfo;
        }

        /// <summary>
        /// A null or empty name matches any entry, so the call then reports whether the popup queue
        /// is non-empty; overlays and history are not searched.
        /// </summary>
        public bool WasPopupRequested( string name = null )
        {
            bool returnVal = false;
            foreach( PopupInfo info in popupList )
            {
                if( string.IsNullOrEmpty( name ) || info.name == name )
                {
                    returnVal = true;
                    break;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Removes only the first match; a null or empty name removes the front of the queue, and
        /// no match leaves it unchanged.
        /// </summary>
        public void RemovePopup( string name )
        {
            int index = -1;
            for( int i = 0; i < popupList.Count; i++ )
            {
                PopupInfo info = popupList[i];
                if( string.IsNullOrEmpty( name ) || info.name == name )
                {
                    index = i;
                    break;
                }
            }

            if( index != -1 )
            {
                popupList.RemoveAt( index );
            }
        }

        public bool WasOverlayRequested( string name = null )
        {
            bool returnVal = false;
            foreach( PopupInfo info in overlayList )
            {
                if( string.IsNullOrEmpty( name ) || info.name == name )
                {
                    returnVal = true;
                    break;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Same matching rules as RemovePopup, applied to the overlay queue.
        /// </summary>
        public void RemoveOverlay( string name )
        {
            int index = -1;
            for( int i = 0; i < overlayList.Count; i++ )
            {
                PopupInfo info = overlayList[i];
                if( string.IsNullOrEmpty( name ) || info.name == name )
                {
                    index = i;
                    break;
                }
            }

            if( index != -1 )
            {
                overlayList.RemoveAt( index );
            }
        }

        /// <summary>
        /// Appends to the back, so requests are served in the order made; a null popupInfo throws
        /// on the isOverlay read.
        /// </summary>
        public void RequestPopup( PopupInfo popupInfo )
        {
            if( popupInfo.isOverlay )
            {
                overlayList.Add( popupInfo );
            }
            else
            {
                popupList.Add( popupInfo );
            }
        }

        /// <summary>
        /// History is left intact by this and the other clear methods.
        /// </summary>
        public void ClearPopupList()
        {
            popupList.Clear();
        }

        public void ClearOverlayList()
        {
            overlayList.Clear();
        }

        public void ClearAllRequests()
        {
            popupList.Clear();
            overlayList.Clear();
        }

        /// <summary>
        /// Each Fire method invokes every current subscriber and does nothing when there are none.
        /// </summary>
        public void FireOkButtonEvent()
        {
            if( okButtonClicked != null )
            {
                okButtonClicked();
            }
        }

        public void FireCloseButtonEvent()
        {
            if( closeButtonClicked != null )
            {
                closeButtonClicked();
            }
        }

        public void FireCancelButtonEvent()
        {
            if( cancelButtonClicked != null )
            {
                cancelButtonClicked();
            }
        }

        /// <summary>
        /// Removes all subscribers of the three button events at once, including ones added by
        /// other code.
        /// </summary>
        public void ClearAllButtonEvent()
        {
            okButtonClicked = null;
            closeButtonClicked = null;
            cancelButtonClicked = null;
        }

        #endregion
    }
}
