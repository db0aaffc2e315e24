/*
 * Drives an NGUI popup through its full cycle: it word-wraps and pages description text,
 * optionally types each page out one character at a time, plays an opening and closing transition,
 * and closes from buttons, from a description click or when its lifetime runs out. SetActive(true)
 * begins each showing. Update then runs every frame on real-time deltas while the popup is flagged
 * active, applying button visibility requests, counting lifetime, stepping the transition and
 * typing text. ClosePopup shows the next page if one remains; otherwise ClosePopupNow plays an
 * exit clip, runs the scale transition in reverse, or calls DisablePopup at once. Listed popups
 * that are flagged active are hidden when this one opens, and one of them is shown again when it
 * closes. Button clicks raise the static events and notify PopupManager.Instance, and rule events
 * go through RulesHandle against the rules list in popupInfo.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using BaseShared.FormSpecs.v4;
using BaseShared.RulesSpecs.v4;

namespace TalviNia
{
    /// <summary>
    /// Awake also adds a RulesHandle if none is present, so rule events always have a handle to
    /// fire through.
    /// </summary>
    [RequireComponent(typeof(RulesHandle))]
    [AddComponentMenu("Brightfield/NGUI Helper/Popup")]
    public class Popup : MonoBehaviour
    {
        /// <summary>
        /// Signatures of the static events below; each receives the popup that raised it.
        /// </summary>
        public delegate void PopupCloseButtonPressedHandler(Popup popup);
        public delegate void PopupOkButtonPressedHandler(Popup popup);
        public delegate void PopupDescriptionPressedHandler(Popup popup);
        
        public UILabel  Title               = null;
        public UILabel  Description         = null;
        public UILabel  ExtraInfo           = null;
        /// <summary>
        /// Page, PageCount and PageDivider are shown together, and only when the text splits into
        /// more than one page.
        /// </summary>
        public UILabel  Page                = null;
        public UISprite PageDivider         = null;
        public UILabel  PageCount           = null;
        /// <summary>
        /// Kept active only while unseen pages remain after the current one.
        /// </summary>
        public GameObject  PageAdvanceNotification = null;
        /// <summary>
        /// Turned on by SetActive(true) and turned off as soon as ClosePopupNow begins a close.
        /// </summary>
        public UISprite Background          = null;
        public UISprite Icon                = null;
        public UIButton Ok                  = null;
        /// <summary>
        /// Visibility requests from EnableButton, applied by Update only while the popup is flagged
        /// active. A flag stays set until the button's activeSelf matches it, so a request made
        /// while inactive takes effect on the first active frame.
        /// </summary>
        bool _setOkActive   = false;
        bool _setOkInactive = false;
        public UIButton Close               = null;
        bool _setCloseActive = false;
        bool _setCloseInactive = false;
        public UIButton Cancel              = null;
        bool _setCancelActive = false;
        bool _setCancelInactive = false;
        /// <summary>
        /// PlayEffects loops over both arrays without checking them, so they must be assigned (an
        /// empty array is fine) before it runs.
        /// </summary>
        public ParticleSystem[] pageTurnVFX = null;
        public Animation[]      pageTurnAnim = null;

        /// <summary>
        /// When false, ClosePopup on the last page leaves the popup open. It only hides the popup
        /// if one of the listed popups is still flagged active.
        /// </summary>
        public bool CloseOnButtonClick = true;
        /// <summary>
        /// Seconds before the popup expires by itself; zero or a negative value turns expiry off.
        /// SetActive gives overrideLifetime precedence when it is above zero.
        /// </summary>
        public float lifetime = -1f;
        /// <summary>
        /// Played when another popup's RestoreRelatedPopups shows this popup again.
        /// </summary>
        public string sfxName = string.Empty;
        /// <summary>
        /// A negative speed plays the exit clip backward from its end; once the clip stops, Update
        /// resets it to speed 1 and time 0.
        /// </summary>
        public float exitAnimSpeed = 1.0f;
        /// <summary>
        /// A non-empty name, together with an Animation found in Start, makes closing use the exit
        /// clip instead of the scale transition.
        /// </summary>
        public string exitAnimName = string.Empty;
        public List<GameObject> hidePopupsOnActivateList = new List<GameObject>();

        [HideInInspector]
        public float overrideLifetime = -1f;
        /// <summary>
        /// Set from overrideLifetime or lifetime on activation. Update sets it to -1 after the
        /// final expiry so the expiry does not fire again while closing.
        /// </summary>
        private float          _currentLifetime = -1f;
        private Animation      exitAnimation    = null;

        /// <summary>
        /// Seconds counted toward the lifetime. It is reset by SetActive, by each page turn and by
        /// DisablePopup.
        /// </summary>
        private float time                   = 0;
        /// <summary>
        /// realtimeSinceStartup from the previous GetDeltaTime call. Unscaled time keeps popup
        /// timing running when Time.timeScale is zero.
        /// </summary>
        private float lastTime              = 0f;

        [HideInInspector]
        public string locTitleId             = null;

        /// <summary>
        /// Scales blended by Vector3.Lerp when there is no AnimationCurveData: t = 0 gives
        /// transitionStart and t = 1 gives transitionEnd.
        /// </summary>
        public Vector3 transitionStart = new Vector3( 1.0f, 1.0f, 1.0f );
        public Vector3 transitionEnd = new Vector3( 1.0f, 1.0f, 1.0f );
        public float transitionTime = -1f;
        /// <summary>
        /// Seconds elapsed in the current transition; clamped to the transition length when the
        /// transition ends.
        /// </summary>
        private float transitionDeltaTime = 0f;

        /// <summary>
        /// Found in Start. When present, its totalTime replaces transitionTime and its curves drive
        /// the scale.
        /// </summary>
        private AnimationCurveData animationCurveData = null;

        public TypeText typeText = new TypeText();
        private bool useTypeText = false;

        /// <summary>
        /// While true, Update steps the open or close animation and skips the typing effect.
        /// isClosing reverses the direction, and the popup is disabled when the reversed transition
        /// ends.
        /// </summary>
        private bool transition = false;
        private bool isClosing = false;
        private bool isUsingExitAnimation = false;

        /// <summary>
        /// Counts pages taken from the list, so it reads 1 once the first page is displayed.
        /// </summary>
        private int pageIndex = 0;
        [HideInInspector]
        public PopupManager.PopupInfo popupInfo;

        private RulesHandle     rulesHandle;
        private bool _isActive = false;

        /// <summary>
        /// Pages not yet displayed. GetNextPage removes from the front, so Count is the number of
        /// pages still to come.
        /// </summary>
        private List<string> formattedPageList;
        
        /// <summary>
        /// Static events shared by every popup. They start as empty delegates, so they can be
        /// invoked without a null check.
        /// </summary>
        public static PopupOkButtonPressedHandler PopupOkButtonPressed = delegate {};
        public static PopupCloseButtonPressedHandler PopupCloseButtonPressed = delegate {};
        public static PopupDescriptionPressedHandler PopupDescriptionPressed = delegate {};

        public enum PopupButtonTypes
        {
            OK = 0,
            CLOSE,
            CANCEL
        }

        public RulesHandle RulesHandle
        {
            get { return rulesHandle; }
        }

        /// <summary>
        /// Returns the logical flag, not the object's state. The flag stays true while another
        /// popup has hidden this one's GameObject.
        /// </summary>
        public bool IsActive()
        {
            return _isActive;
        }

        /// <summary>
        /// Curve data wins over the inspector value: with transitionTime 0.3 and a totalTime of
        /// 0.5, this returns 0.5. Before Start has looked up the curve data, it returns
        /// transitionTime.
        /// </summary>
        public float GetTransitionTime()
        {
            float time = transitionTime;
            if ( animationCurveData != null )
            {
                time = animationCurveData.totalTime;
            }
            return time;
        }

        //Allows the ui to be parented under a parent object for layering
        public GameObject ParentPopup;
        
        /// <summary>
        /// Counts any listed popup whose _isActive flag is still set. HideRelatedPopups deactivates
        /// only the GameObject and leaves that flag untouched, so a popup it hid is counted here.
        /// </summary>
        private bool AreAnyOverlaysHidden()
        {
            bool isHidden = false;

            foreach ( GameObject goPopup in hidePopupsOnActivateList )
            {
                if ( goPopup != null )
                {
                    // Only the first Popup component on the listed object itself is considered.
                    Popup otherPopup = goPopup.GetComponents<Popup>().FirstOrDefault();
                    if ( otherPopup != null &&
                         otherPopup.IsActive() )
                    {
                        isHidden = true;
                        break;
                    }
                }
            }

            return isHidden;
        }

        /// <summary>
        /// Reactivates only the first listed popup still flagged active and plays its sfxName, then
        /// stops; any other hidden popups stay hidden.
        /// </summary>
        private void RestoreRelatedPopups()
        {
            foreach ( GameObject goPopup in hidePopupsOnActivateList )
            {
                if ( goPopup != null )
                {
                    Popup otherPopup = goPopup.GetComponents<Popup>().FirstOrDefault();
                    if ( otherPopup != null &&
                         otherPopup.IsActive() )
                    {
                        goPopup.SetActive( true );

                        if ( string.IsNullOrEmpty( otherPopup.sfxName ) == false )
                        {
                            AudioController.Play( otherPopup.sfxName );
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Deactivates the object of every listed popup flagged active and leaves their flags set,
        /// which is how RestoreRelatedPopups and AreAnyOverlaysHidden find them later.
        /// </summary>
        private void HideRelatedPopups()
        {
            foreach ( GameObject goPopup in hidePopupsOnActivateList )
            {
                if ( goPopup != null )
                {
                    Popup otherPopup = goPopup.GetComponents<Popup>().FirstOrDefault();
                    if ( otherPopup != null &&
                         otherPopup.IsActive() )
                    {
                        goPopup.SetActive( false );
                    }
                }
            }
        }

        /// <summary>
        /// activeSelf reports the object's own flag and ignores whether its ancestors are active.
        /// </summary>
        private bool IsParentActive()
        {
            if ( ParentPopup != null )
                return ParentPopup.activeSelf;
            else
                return this.gameObject.activeSelf;
        }

        private void SetParentActive( bool enable )
        {
            if ( ParentPopup != null )
                ParentPopup.SetActive( enable );
            else
                this.gameObject.SetActive( enable );
        }

        /// <summary>
        /// Resets the lifetime clock and starts the opening transition when one exists. With false,
        /// it only clears the flag, resets timers and may apply the t = 0 scale; it deactivates
        /// nothing, because DisablePopup does that.
        /// </summary>
        public void SetActive( bool enable )
        {
            _isActive = enable;

            time = 0;
            lastTime = Time.realtimeSinceStartup;

            float finalTransitionTime = GetTransitionTime();
            if ( finalTransitionTime > 0 )
            {
                transition = true;
                transitionDeltaTime = 0f;
                // Applies the starting pose at once, so the first visible frame does not show the
                // previous scale.
                UpdateTransition( 0f );
            }

            if ( enable )
            {
                HideRelatedPopups();

                // Checked before SetParentActive below, so effects play only when the popup's
                // object was already active beforehand.
                if ( IsParentActive() == true )
                {
                    PlayEffects();
                }

                if ( Background != null )
                {
                    Background.gameObject.SetActive( true );
                }

                //use the override lifetime if it was set
                if ( overrideLifetime > 0f )
                    _currentLifetime = overrideLifetime;
                else
                    _currentLifetime = lifetime;

                // enable is always true inside this branch.
                SetParentActive( enable );
            }
        }

        /// <summary>
        /// Runs once, before the first Update. It wires click handlers through UIEventListener and
        /// forces each assigned button and the description on; later visibility changes go through
        /// EnableButton.
        /// </summary>
        public void Start()
        {
            if ( Ok != null )
            {
                Ok.gameObject.SetActive( true );
                UIEventListener.Get( Ok.gameObject ).onClick += OkButtonClick;
            }

            if ( Close != null )
            {
                Close.gameObject.SetActive( true );
                UIEventListener.Get( Close.gameObject ).onClick += CloseButtonClick;
            }

            if ( Cancel != null )
            {
                Cancel.gameObject.SetActive( true );
                UIEventListener.Get( Cancel.gameObject ).onClick += CancelButtonClick;
            }

            if ( Description != null )
            {
                Description.gameObject.SetActive( true );
                UIEventListener.Get( Description.gameObject ).onClick += DescriptionClick;
            }

            // Looked up here rather than in Awake, so GetTransitionTime ignores curve data until
            // Start has run.
            animationCurveData = GetComponentInChildren<AnimationCurveData>();

            exitAnimation = GetComponentInChildren<Animation>();

        }

        public void Awake()
        {
            rulesHandle = this.gameObject.GetComponent<RulesHandle>();
            if( rulesHandle == null )
            {
                rulesHandle = gameObject.AddComponent<RulesHandle>();
            }
        }

        /// <summary>
        /// Only records the request; Update applies it on the next active frame. A request for an
        /// unassigned button is ignored.
        /// </summary>
        public void EnableButton( PopupButtonTypes buttonType, bool enable )
        {
            switch ( buttonType )
            {
                case PopupButtonTypes.OK:
                    if ( Ok != null )
                    {
                        _setOkActive = enable;
                        _setOkInactive = !enable;
                    }
                break;

                case PopupButtonTypes.CLOSE:
                    if ( Close != null )
                    {
                        _setCloseActive = enable;
                        _setCloseInactive = !enable;
                    }
                break;

                case PopupButtonTypes.CANCEL:
                    if ( Cancel != null )
                    {
                        _setCancelActive = enable;
                        _setCancelInactive = !enable;
                    }
                break;
            }
        }

        /// <summary>
        /// The static event fires first and the manager event last, with ClosePopup between them.
        /// On a multi-page popup, each click fires both events even though ClosePopup only turns
        /// the page.
        /// </summary>
        public void OkButtonClick( GameObject go )
        {
            PopupOkButtonPressed( this );

            ClosePopup();

            PopupManager.Instance.FireOkButtonEvent();
        }

        /// <summary>
        /// Same order as OkButtonClick: static event, ClosePopup, then the manager event.
        /// </summary>
        public void CloseButtonClick( GameObject go )
        {
            PopupCloseButtonPressed( this );
            
            ClosePopup();

            PopupManager.Instance.FireCloseButtonEvent();
        }

        /// <summary>
        /// Cancel also drops the handlers the popup's request added, so a later OK does not run them.
        /// </summary>
        public void CancelButtonClick( GameObject go )
        {        
            ClosePopup();

            PopupManager.Instance.FireCancelButtonEvent();
            PopupManager.Instance.ClearAllButtonEvent();
        }

        /// <summary>
        /// Acts only when no button is visible, which lets the text itself advance pages and close
        /// the popup. For example, Ok assigned but inactive with Cancel and Close unassigned passes
        /// the check.
        /// </summary>
        public void DescriptionClick( GameObject go )
        {
            if( ( Ok == null || !Ok.gameObject.activeSelf ) &&
                ( Cancel == null || !Cancel.gameObject.activeSelf ) &&
                ( Close == null || !Close.gameObject.activeSelf ) )
            {
                PopupDescriptionPressed( this );
                ClosePopup();
            }
        }

        /// <summary>
        /// Breaks a line after the first word that brings it to width characters or more, so lines
        /// can run past width. With width 10, "the quick brown fox" becomes "the quick brown\nfox
        /// \n". Every paragraph, including the last, ends with '\n'. A width of zero or less
        /// returns the substituted text unwrapped.
        /// </summary>
        public static string FormatText( string text, int width )
        {
            System.Text.StringBuilder fullText = new System.Text.StringBuilder();

            string cleanString = ConvertEscapeChars.Substitute( text );

            if ( width > 0 )
            {
                string[] lines = cleanString.Split( '\n' );
                foreach ( string paragraph in lines )
                {
                    // Splits on single spaces only, so a double space yields an empty word and
                    // keeps the extra space.
                    string[] words = paragraph.Split( ' ' );

                    System.Text.StringBuilder lineText = new System.Text.StringBuilder();
                    for ( int i = 0; i < words.Length; i++ )
                    {
                        lineText.Append( words[ i ] );

                        //add a space between words
                        if ( lineText.Length < width )
                        {
                            lineText.Append( ' ' );
                        }
                        else
                        {
                            //start a new line
                            lineText.Append( '\n' );
                            fullText.Append( lineText );
                            lineText.Remove( 0, lineText.Length );
                        }
                    }

                    //append the last line
                    fullText.Append( lineText );

                    fullText.Append( '\n' );
                }
            }
            else
            {
                fullText.Append( cleanString );
            }

            return fullText.ToString();
        }

        /// <summary>
        /// Does nothing, and leaves the useTypeText setting unchanged, when Description is
        /// unassigned. Otherwise it wraps the text, splits it into pages and shows the first page.
        /// </summary>
        public void SetDescription( string text, int width, int pageLength, bool useTypeText )
        {
            if ( Description != null )
            {
                this.useTypeText = useTypeText;

                string fullText = FormatText( text, width );

                CreatePages( fullText, pageLength );

                PageBegin();
            }
        }

        private void SetPageAdvanceNotification( bool enable )
        {
            if ( PageAdvanceNotification != null )
            {
                PageAdvanceNotification.SetActive( enable );
            }
        }

        /// <summary>
        /// PageCount shows the total because this runs before any page has been removed from the
        /// list.
        /// </summary>
        private void ShowPageLabel( int count )
        {
            if ( Page != null )
            {
                Page.gameObject.SetActive( true );
            }

            if ( PageCount != null )
            {
                PageCount.gameObject.SetActive( true );
                PageCount.text = formattedPageList.Count.ToString();
            }

            if ( PageDivider != null )
            {
                PageDivider.gameObject.SetActive( true );
            }

            SetPageAdvanceNotification( true );
        }

        private void SetPageLabel( int page )
        {
            if ( Page != null )
            {
                Page.text = page.ToString();
            }
        }

        private void HidePageLabel()
        {
            if ( Page != null )
            {
                Page.gameObject.SetActive( false );
            }

            if ( PageCount != null )
            {
                PageCount.gameObject.SetActive( false );
            }

            if ( PageDivider != null )
            {
                PageDivider.gameObject.SetActive( false );
            }

            SetPageAdvanceNotification( false );
        }

        /// <summary>
        /// A '\f' forces a page break. Within each piece, words are added until the page reaches
        /// pageLength characters; '\n' counts as a character, since only spaces split words. With
        /// pageLength 12, "one two three four" gives "one two three" and "four ". A pageLength of
        /// zero or less keeps the whole text as one page.
        /// </summary>
        private void CreatePages( string formattedText, int pageLength )
        {
            formattedPageList = new List<string>();

            if ( pageLength > 0 )
            {
                string[] pages = formattedText.Split( '\f' );
                foreach ( string text in pages )
                {
                    string[] words = text.Split( ' ' );
                    
                    System.Text.StringBuilder pageText = new System.Text.StringBuilder();
                    for ( int i = 0; i < words.Length; i++ )
                    {
                        pageText.Append( words[ i ] );

                        //add a space between words
                        if ( pageText.Length < pageLength )
                        {
                            pageText.Append( ' ' );
                        }
                        else
                        {
                            //start a new page
                            formattedPageList.Add( pageText.ToString() );
                            pageText.Remove( 0, pageText.Length );
                        }
                    }

                    //append the last page
                    if ( pageText.Length > 0 )
                    {
                        formattedPageList.Add( pageText.ToString() );
                    }
                }
            }
            else
            {
                formattedPageList.Add( formattedText );
            }

            // The label shows 0 here; PageBegin then increments the index to 1 when it takes the
            // first page.
            pageIndex = 0;

            if ( formattedPageList.Count > 1 )
            {
                ShowPageLabel( formattedPageList.Count );
                SetPageLabel( pageIndex );
            }
            else
            {
                HidePageLabel();
            }
        }

        /// <summary>
        /// Returns an empty string when no pages remain. The advance notification stays on only
        /// while more pages follow the one returned.
        /// </summary>
        private string GetNextPage()
        {
            string page = string.Empty;
            if ( formattedPageList != null && formattedPageList.Count > 0 )
            {
                page = formattedPageList[ 0 ];
                formattedPageList.RemoveAt( 0 );
                pageIndex++;
            }

            SetPageAdvanceNotification( formattedPageList != null && formattedPageList.Count > 0 );

            return page;
        }

        /// <summary>
        /// When typing is on, the label starts empty and Update reveals the page one character at a
        /// time. The page label shows a 1-based number because GetNextPage has already incremented
        /// the index.
        /// </summary>
        public void PageBegin()
        {
            string page = StringVariableDecoder.Substitute( GetNextPage() );
            if ( useTypeText )
            {
                Description.text = typeText.Begin( page );
            }
            else
            {
                Description.text = page;
            }
            
            SetPageLabel( pageIndex );
        }

        /// <summary>
        /// True once no pages remain after the one currently displayed, or when none were ever
        /// created.
        /// </summary>
        public bool PageEnd()
        {
            bool isEnd = true;
            if ( formattedPageList != null && formattedPageList.Count > 0 )
            {
                isEnd = false;
            }
            return isEnd;
        }

        public void PlayEffects()
        {
            foreach ( ParticleSystem vfx in pageTurnVFX )
            {
                vfx.Play();
            }

            foreach ( Animation anim in pageTurnAnim )
            {
                anim.Play();
            }
        }

        /// <summary>
        /// Scales ParentPopup when it is set, so the whole layered hierarchy animates together.
        /// </summary>
        private void SetScale( Vector3 scale )
        {
            if ( ParentPopup != null )
                ParentPopup.transform.localScale = scale;
            else
                this.gameObject.transform.localScale = scale;
        }

        /// <summary>
        /// Moves by an offset from the current position and keeps z unchanged.
        /// </summary>
        private void SetPosition( Vector2 translation )
        {
            Vector3 pos = new Vector3();
            if ( ParentPopup != null )
            {
                pos.x = ParentPopup.transform.position.x + translation.x;
                pos.y = ParentPopup.transform.position.y + translation.y;
                pos.z = ParentPopup.transform.position.z;
                ParentPopup.transform.position = pos;
            }
            else
            {
                pos.x = this.gameObject.transform.position.x + translation.x;
                pos.y = this.gameObject.transform.position.y + translation.y;
                pos.z = this.gameObject.transform.position.z;
                this.gameObject.transform.position = pos;
            }
        }

        /// <summary>
        /// t runs from 0 (closed) to 1 (open). Curves are evaluated on that normalized t, not on
        /// seconds. An axis with no curve stays at scale 1. Without curve data, the scale is lerped
        /// between transitionStart and transitionEnd.
        /// </summary>
        private void UpdateTransition( float t )
        {
            if ( animationCurveData != null )
            {
                Vector3 scale = new Vector3();
                if ( animationCurveData.animCurveScaleX != null )
                {
                    scale.x = animationCurveData.animCurveScaleX.Evaluate( t );
                }
                else
                {
                    scale.x = 1.0f;
                }

                if ( animationCurveData.animCurveScaleY != null )
                {
                    scale.y = animationCurveData.animCurveScaleY.Evaluate( t );
                }
                else
                {
                    scale.y = 1.0f;
                }

                scale.z = 1.0f;

                // With its upper bound equal to the value itself, this clamp acts as max(value,
                // 0.01): a curve value of 0 becomes 0.01, so the scale never reaches zero.
                scale.x = Mathf.Clamp( scale.x, 0.01f, scale.x );
                scale.y = Mathf.Clamp( scale.y, 0.01f, scale.y );

                SetScale( scale );

                Vector2 translation = new Vector2();
                if ( animationCurveData.animCurvePosX != null )
                {
                    translation.x = animationCurveData.animCurvePosX.Evaluate( t );
                }
                else
                {
                    translation.x = 0f;
                }

                if ( animationCurveData.animCurvePosY != null )
                {
                    translation.y = animationCurveData.animCurvePosY.Evaluate( t );
                }
                else
                {
                    translation.y = 0f;
                }
            }
            else
            {
                //modify scale
                SetScale( Vector3.Lerp( transitionStart, transitionEnd, t ) );
            }
        }

        /// <summary>
        /// Serializable so refreshRate can be edited in the inspector as part of the popup.
        /// </summary>
        [System.Serializable]
        public class TypeText
        {
            /// <summary>
            /// Seconds per revealed character.
            /// </summary>
            public float refreshRate = 0.05f;

            private int index = 0;
            private float time = 0f;
            private bool isActive = false;
            private string finalText;
            private string typedText;

            public bool IsActive()
            {
                return isActive;
            }

            /// <summary>
            /// Does not reset the time accumulator, so a leftover fraction of a tick carries into
            /// the next page.
            /// </summary>
            public string Begin( string text )
            {
                index = 0;
                finalText = text;
                typedText = string.Empty;
                isActive = true;

                return typedText;
            }

            public string End()
            {
                isActive = false;
                typedText = finalText;

                return typedText;
            }

            /// <summary>
            /// Uses scaled Time.deltaTime, unlike the popup's real-time clock. Each whole
            /// refreshRate adds one character: with 0.05 and a 0.12 s frame, two characters appear
            /// and 0.02 s carries over. It goes inactive on the first tick after the last
            /// character. The loop ends only because each pass subtracts refreshRate, so
            /// refreshRate must stay above zero.
            /// </summary>
            public string Update()
            {
                time += Time.deltaTime;

                while ( time > refreshRate )
                {
                    time -= refreshRate;

                    if ( index < finalText.Length )
                    {
                        typedText += finalText[ index ];
                        index++;
                    }
                    else
                    {
                        isActive = false;
                    }
                }

                return typedText;
            }
        }
        
        /// <summary>
        /// GetDeltaTime runs every frame, even when inactive, so lastTime stays current and
        /// reactivation does not see a large gap.
        /// </summary>
        public void Update()
        {
            float deltaTime = GetDeltaTime();

            if ( _isActive == true )
            {
                #region update button activation

                // A request takes two frames: the first changes the object, and the second sees
                // activeSelf match and clears the flag.
                if ( Ok != null )
                {
                    if ( _setOkActive == true )
                    {
                        if ( Ok.gameObject.activeSelf == true )
                            _setOkActive = false;
                        else
                            Ok.gameObject.SetActive( true );
                    }

                    if ( _setOkInactive == true )
                    {
                        if ( Ok.gameObject.activeSelf == false )
                            _setOkInactive = false;
                        else
                            Ok.gameObject.SetActive( false );
                    }
                }

                if ( Cancel != null )
                {
                    if ( _setCancelActive == true )
                    {
                        if ( Cancel.gameObject.activeSelf == true )
                            _setCancelActive = false;
                        else
                            Cancel.gameObject.SetActive( true );
                    }

                    if ( _setCancelInactive == true )
                    {
                        if ( Cancel.gameObject.activeSelf == false )
                            _setCancelInactive = false;
                        else
                            Cancel.gameObject.SetActive( false );
                    }
                }

                if ( Close != null )
                {
                    if ( _setCloseActive == true )
                    {
                        if ( Close.gameObject.activeSelf == true )
                            _setCloseActive = false;
                        else
                            Close.gameObject.SetActive( true );
                    }

                    if ( _setCloseInactive == true )
                    {
                        if ( Close.gameObject.activeSelf == false )
                            _setCloseInactive = false;
                        else
                            Close.gameObject.SetActive( false );
                    }
                }

                #endregion

                // The budget includes the opening and closing transitions: lifetime 3 with a 0.5 s
                // transition expires after 4 s of counted time.
                if( _currentLifetime > 0f )
                {
                    float allTimes = _currentLifetime;
                    float transitionTime = GetTransitionTime();
                    if ( transitionTime > 0 )
                    {
                        allTimes += transitionTime * 2f; //times two since we animate twice (open and close times)
                    }

                    if ( time > allTimes )
                    {
                        RunRuleEvent( "popup_life_expire" );
                        ClosePopup();
                        // A page turn inside ClosePopup resets time to 0, so this check keeps the
                        // lifetime for the next page. Only a final close, which leaves time
                        // unchanged, turns expiry off.
                        if ( time > allTimes )
                        {
                            _currentLifetime = -1f;
                        }
                    }

                    time += deltaTime;
                }
                

                if ( transition )
                {
                    if ( isUsingExitAnimation )
                    {
                        // Waits for the exit clip to stop, rewinds a reversed clip for its next
                        // use, then tears down.
                        if ( !exitAnimation.isPlaying )
                        {
                            if ( exitAnimSpeed < 0 )
                            {
                                exitAnimation.animation[exitAnimName].speed = 1.0f;
                                exitAnimation.animation[exitAnimName].time = 0.0f;
                            }
                            DisablePopup();
                        }
                    }
                    else
                    {
                        float transitionTime = GetTransitionTime();
                        if ( transitionTime > 0 )
                        {
                            // With a 0.5 s transition and 0.2 s elapsed, t is 0.4 when opening and
                            // 0.6 when closing.
                            float t = transitionDeltaTime / transitionTime;
                            if ( isClosing )
                            {
                                t = 1.0f - t;
                            }
                            UpdateTransition( t );
                        }

                        transitionDeltaTime += deltaTime;
                        // Snaps to the exact end pose, because the last frame's t rarely lands on
                        // 0 or 1.
                        if ( transitionDeltaTime > transitionTime )
                        {
                            transitionDeltaTime = transitionTime;
                            transition = false;

                            if ( isClosing )
                            {
                                UpdateTransition( 0f );
                                DisablePopup();
                            }
                            else
                            {
                                UpdateTransition( 1f );
                            }
                        }
                    }
                }
                else if ( Description != null )
                {
                    if ( typeText.IsActive() )
                    {
                        if ( Input.touchCount > 0 ||
                             Input.GetKeyDown( KeyCode.Space ) ||
                             Input.GetMouseButtonDown( 0 ) )
                        {
                                Description.text = typeText.End();
                        }
                        else
                        {
                                Description.text = typeText.Update();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Final teardown. It clears the text and all timing and transition state, deactivates the
        /// popup (or its ParentPopup) and shows one hidden related popup again.
        /// </summary>
        public void DisablePopup()
        {
            if ( Description != null )
            {
                Description.text = string.Empty;
            }
            time = 0f;
            transitionDeltaTime = 0f;
            _isActive = false;
            transition = false;
            isClosing = false;
            isUsingExitAnimation = false;

            SetParentActive( false );

            RestoreRelatedPopups();
        }

        /// <summary>
        /// Ignored while an exit clip is already playing. An exit clip takes precedence over the
        /// scale transition, and with neither available the popup is disabled immediately. The
        /// isClosing guard keeps repeated calls from restarting a reverse transition.
        /// </summary>
        public void ClosePopupNow()
        {
            if ( isUsingExitAnimation == false )
            {
                if ( Background != null )
                {
                    Background.gameObject.SetActive( false );
                }

                if ( exitAnimation != null &&
                     string.IsNullOrEmpty( exitAnimName ) == false )
                {
                    if ( exitAnimSpeed < 0 )
                    {
                        // A negative speed plays the clip backward, so playback starts at the
                        // clip's end.
                        exitAnimation.animation[exitAnimName].time = exitAnimation.animation[exitAnimName].length;
                    }
                    exitAnimation.animation[exitAnimName].speed = exitAnimSpeed;
                    exitAnimation.Play( exitAnimName );
                    isUsingExitAnimation = true;
                    transition = true;
                }
                else
                {
                    float transitionTime = GetTransitionTime();
                    if ( transitionTime > 0 )
                    {
                        if ( isClosing == false )
                        {
                            isClosing = true;
                            transition = true;
                            transitionDeltaTime = 0f;
                        }
                    }
                    else
                    {
                        DisablePopup();
                    }
                }

                
            }
        }

        /// <summary>
        /// Fires "popup_close" on every call, including calls that only turn the page. A page turn
        /// also restarts the lifetime clock and replays the effects.
        /// </summary>
        public void ClosePopup()
        {
            RunRuleEvent( "popup_close" );

            if ( !PageEnd() )
            {
                time = 0;
                PageBegin();
                PlayEffects();
            }
            else
            {
                if ( CloseOnButtonClick )
                {
                    ClosePopupNow();
                }
                else
                {
                    // With CloseOnButtonClick off, the popup is hidden only while some listed
                    // popup is still flagged active; _isActive stays true here.
                    if ( AreAnyOverlaysHidden() )
                    {
                        SetParentActive( false );
                        RestoreRelatedPopups();
                    }
                }
            }
        }

        /// <summary>
        /// Returns real seconds since the previous call. A negative lastTime restarts the clock and
        /// returns 0.
        /// </summary>
        private float GetDeltaTime()
        {
            float deltaTime = 0f;
            if ( lastTime < 0 )
            {
                lastTime = Time.realtimeSinceStartup;
                deltaTime = 0f;
            }
            else
            {
                deltaTime = Time.realtimeSinceStartup - lastTime;
                lastTime = Time.realtimeSinceStartup;
            }
            return deltaTime;
        }

        /// <summary>
        /// A no-op unless there is a rules handle and popupInfo carries a definition with a rules
        /// list.
        /// </summary>
        public void RunRuleEvent( string eventName )
        {
            if ( rulesHandle != null && 
                 popupInfo.popupDefinition != null && 
                 popupInfo.popupDefinition.rulesList != null )
            {
                rulesHandle.FireEventOnRuleList( eventName, popupInfo.popupDefinition.rulesList );
            }
        }

        /// <summary>
        /// Fires the "yes" rule event on this popup's rules list; RunNoEvent below does the same
        /// with "no".
        /// </summary>
        public void RunYesEvent()
        {
            RunRuleEvent( "yes" );
        }

        public void RunNoEvent()
        {
            RunRuleEvent( "no" );
        }
    }
}
