using UnityEngine;
using System.Collections.Generic;

public class AnimationController : MonoBehaviour
{

    /// <summary>
    /// Simple class for holding onto the AnimationVar and the animation state we are expecting it to run on.
    /// </summary>
    private class AnimVarHelper
    {
        /// <summary>
        /// AnimationVar to set
        /// </summary>
        public Rules.AnimationVar m_av;
        /// <summary>
        /// The state we expect to fire on.
        /// </summary>
        public int m_stateCalledFrom;


        public int m_layer;

        public AnimVarHelper(Rules.AnimationVar av, int currentStateHash, int layer)
        {
            m_av = av;
            m_stateCalledFrom = currentStateHash;
            m_layer = layer;
        }
    }
    /// <summary>
    /// This is the main animator on the object. We keep it on the AnimationController and 
    /// then expose the animator inputs to the game logic.
    /// </summary>
    private Animator m_animator;

    private int m_layerCount;

    /// <summary>
    /// This is used for animations that will fire OnEnter of the next state.
    /// </summary>
    private List<AnimVarHelper> m_onEnterVars = new List<AnimVarHelper>(10);
    /// <summary>
    /// This is for the animations that will fire when we leave the current state.
    /// </summary>
    private List<AnimVarHelper> m_onExitVars = new List<AnimVarHelper>(10);
    /// <summary>
    /// The current state of the animator. We use this to run checks to see if we changed states.
    /// </summary>
    private List<int> m_currentState = null;

    private Dictionary<string, string> m_previousState = new Dictionary<string,string>();

    /// <summary>
    /// For having animations on the AnimationController object. but then calling a Rule to modify an event.
    /// </summary>
    private Dictionary<string, List<Rules.EventRules>> m_registeredRulesCallbacks = new Dictionary<string,List<Rules.EventRules>>();

    /// <summary>
    /// Simple storage variable that allows us to queue animator inputs that are coming in while we don't have an animator.
    /// </summary>
    private List<Rules.AnimationVar> m_avQueue = new List<Rules.AnimationVar>();


    /// <summary>
    /// Data structure to hold on to rules and animation vars when we are trying to affect the animation from a local machine where the animator is not loaded.
    /// </summary>
    private Dictionary<string, object> m_forcedQueue = new Dictionary<string, object>();

    public bool DebugMode = false;

    /// <summary>
    /// Looks up the animator again whenever the object is re-enabled.
    /// </summary>
    public void OnEnable()
    {
        SetupAnimator();
    }

    /// <summary>
    /// Get the Animator object and validate it's there.
    /// </summary>
    private void SetupAnimator()
    {
        m_animator = gameObject.GetComponentInChildren<Animator>();
        if (m_animator)
        {
            m_layerCount = m_animator.layerCount;

            m_currentState = new List<int>(m_layerCount);
            for (int i = 0; i < m_layerCount; ++i)
			{
					m_currentState.Add(m_animator.GetCurrentAnimatorStateInfo(i).nameHash);
				// ignore base layer.
					if(i>0) {
                                        m_animator.SetLayerWeight(i,1.0f);
					}
			}
            m_animator.layersAffectMassCenter = false;
// Prevent console update log errors from appearing for invalid variable names.
            m_animator.logWarnings = false;
        }

    }

    /// <summary>
    /// Each frame we run a check for sanity then we check the current animation state of the animator object to see if we updated.
    /// </summary>
    public void Update()
    {
        if (m_animator)
        {
            for (int i = 0; i < m_layerCount; ++i)
            {
                // A changed name hash on a layer means the state changed since last frame; vars
                // queued from the old state fire once, then the new hash is stored.
                if (m_currentState[i] != m_animator.GetCurrentAnimatorStateInfo(i).nameHash)
				{
				// if something changed then liquify all the variables lined up to cook off on the start.
					for (int x = 0; x < m_onEnterVars.Count; ++x)
					{
						if (m_onEnterVars[x].m_stateCalledFrom == m_currentState[i] && m_onEnterVars[x].m_layer == i)
						{
							ProcessAnimationVar(m_onEnterVars[x].m_av);
							// Post-decrement keeps the index on the next element after removal so
							// none is skipped.
							m_onEnterVars.RemoveAt(x--);
						}
					}
					m_currentState[i] = m_animator.GetCurrentAnimatorStateInfo(i).nameHash;
				}
				else if (m_animator.IsInTransition(i))
				{
				// if we just started the transition then audio we were meant to fire off OnExit we should do before we blend into this state.
					for (int x = 0; x < m_onExitVars.Count; ++x)
					{ 
						// when we enter a state that we no longer want an animationVar for, this causes stale AnimVars to linger on.
						// for example, EnteringTaunt, we wait to see the animation then we want to Taunt, we leave the EnteringTaunt into the Taunt animation and we don't want the stale animation vars to stay
						// when those values are already set for the target state.
						// should be reasonably safe as we want to still fire the current animations OnExit which are still the same here.
						if (m_onExitVars[x].m_stateCalledFrom != m_currentState[i] && m_onExitVars[x].m_layer == i)
						{
							ProcessAnimationVar(m_onExitVars[x].m_av);
							// and remove what just ran.
							m_onExitVars.RemoveAt(x--);
						}
					}					
				}				
			}
				
			if(DebugMode)
			{
// this is debug call to allow you to fire animations on the local client as you play with the controller.
				DebugAnimations();
			}
		}

// No animator yet, so try to find it again.
			else
			{
					SetupAnimator();
			}

// Process the animator inputs that were queued up.
		if (m_animator && m_avQueue.Count > 0)
		{
            // Re-queued vars from ProcessAnimationVar would land here while iterating, but that
            // only happens without an animator, and this block runs only with one; otherwise
            // the queue waits for the animator.
            for (int i = 0; i < m_avQueue.Count; ++i)
            {
					UpdateAnimatorInputs( m_avQueue[i] );
            }				
				m_avQueue.Clear();				
		}

        ProcessForceInputQueue();
    }

    /// <summary>
    /// Queues an AnimationVar to be processed on the next Update.
    /// </summary>
    /// <param name="av"></param>
    public void QueueAnimatorInputs(Rules.AnimationVar av)
    {
        m_avQueue.Add(av);
    }

    /// <summary>
    /// Applies or schedules the AnimationVar according to its timing, registers its rules and processes its child AnimationVars.
    /// </summary>
    /// <param name="av"></param>
    private void UpdateAnimatorInputs(Rules.AnimationVar av)
    {
		if (m_animator)
		{
			// An empty or null "when" means immediate; any other text must match an AnimvarTiming
			// name exactly or Enum.Parse throws.
			AnimvarTiming timing = AnimvarTiming.IMMEDIATE;
			if(!string.IsNullOrEmpty(av.when))
			{
				timing = (AnimvarTiming)System.Enum.Parse(typeof(AnimvarTiming), av.when);
			}

            if (timing == AnimvarTiming.IMMEDIATE)
			{        
				ProcessAnimationVar(av);
			}
			else if (timing == AnimvarTiming.ON_ENTER_NEXT_STATE)
			{
				// The state to wait on is read from av.layer, the same layer compared in Update.
				m_onEnterVars.Add(new AnimVarHelper(av, m_animator.GetCurrentAnimatorStateInfo(av.layer).nameHash, av.layer));
			}
			else if (timing == AnimvarTiming.ON_EXIT_NEXT_STATE)
			{
				m_onExitVars.Add(new AnimVarHelper(av, m_animator.GetCurrentAnimatorStateInfo(av.layer).nameHash, av.layer));
			}


            if (av.ruleList != null && av.ruleList.Count > 0)
            {
                foreach (KeyValuePair<string, Rules.RuleList> el in av.ruleList.rulesByEventName)
                {
                    if (!m_registeredRulesCallbacks.ContainsKey(el.Key))
                    {
                        m_registeredRulesCallbacks.Add(el.Key, new List<Rules.EventRules>());
                    }
                    else
                    {
                        // Registering the same event name again replaces earlier rule lists rather
                        // than adding to them, so at most one list is kept per event.
                        m_registeredRulesCallbacks[el.Key].Clear();
                    }
                    m_registeredRulesCallbacks[el.Key].Add(av.ruleList);
                }
            }

            if (av.avList != null && av.avList.Count > 0)
            {
				for (int i = 0; i < av.avList.Count; ++i)
				{
                    // Child vars are handled recursively with the same timing rules, each by its
                    // own "when".
                    UpdateAnimatorInputs(av.avList[i]);
				}			  
            }
		}
    }

    /// <summary>
    /// simple process of setting an animator input
    /// </summary>
    /// <param name="av"></param>
    public void ProcessAnimationVar(Rules.AnimationVar av)
    {
        // The first value seen is only a placeholder; when the animator exists it is overwritten
        // below with the value read before setting.
        if (!m_previousState.ContainsKey(av.varName))
        {
            m_previousState.Add(av.varName, av.value);
        }

        // Without an animator the var is queued for the next Update instead of being applied.
        if (m_animator == null)
        {
            this.QueueAnimatorInputs(av);
            return;
        }
		{
        if (av.type.Equals("bool"))
        {            
            m_previousState[av.varName] = m_animator.GetBool(av.varName).ToString();
            bool b = System.Convert.ToBoolean(av.value);
			m_animator.SetBool(av.varName, b );
        }
        else if (av.type.Equals("float"))
        {
            m_previousState[av.varName] = m_animator.GetFloat(av.varName).ToString();
            float f = System.Convert.ToSingle(av.value);
			m_animator.SetFloat(av.varName, f );
        }
        else if (av.type.Equals("int"))
        {
            m_previousState[av.varName] = m_animator.GetInteger(av.varName).ToString();
            int i = System.Convert.ToInt32(av.value);
			m_animator.SetInteger(av.varName, i );
        }
        else
        {
			// Any type other than bool, float or int is taken as an enum type name; the enum value
			// is parsed from its name and set as an integer parameter.
			System.Type et = System.Type.GetType(av.type);
			int i = (int)System.Enum.Parse( et, av.value );
            m_previousState[av.varName] = m_animator.GetInteger(av.varName).ToString();
			m_animator.SetInteger(av.varName, i );
        }
		}
    }

    /// <summary>
    /// Restores the parameter value recorded by the last ProcessAnimationVar for this name; does
    /// nothing if none was recorded or there is no animator.
    /// </summary>
    public void RevertAnimationVar(Rules.AnimationVar av)
    {
        if (m_animator != null && m_previousState.ContainsKey(av.varName))
        {
            string v = m_previousState[av.varName];
            if (av.type.Equals("bool"))
            {                
				bool b = System.Convert.ToBoolean(v);
				m_animator.SetBool(av.varName, b );

            }
            else if (av.type.Equals("float"))
            {
                float f = System.Convert.ToSingle(v);
				m_animator.SetFloat(av.varName, f );

            }
            else if (av.type.Equals("int"))
            {
                int i = System.Convert.ToInt32(v);
				m_animator.SetInteger(av.varName, i );
            }
            else
            {
				System.Type et = System.Type.GetType(av.type);
				int i = (int)System.Enum.Parse( et, v );
				m_animator.SetInteger(av.varName, i );
            }
        }
    }

    /// <summary>
    /// Sets a float, int or bool parameter directly; other types are ignored. Without an animator
    /// the value is kept, last write per name wins, and applied in Update.
    /// </summary>
    public void ForceInput<T>(string name, T value)
    {
        if(m_animator == null)
        {
			m_animator = gameObject.GetComponentInChildren<Animator>();
		}
        if (m_animator == null)
        {
            if (m_forcedQueue.ContainsKey(name))
            {
                m_forcedQueue[name] = value;
            }
            else
            {
                m_forcedQueue.Add(name, value);
            }
            return;
        }
        if (value is float)
        {
            m_animator.SetFloat(name, (float)(object)value);
        }
        else if (value is int)
        {
            m_animator.SetInteger(name, (int)(object)value);
        }
        else if (value is bool)
        {
            m_animator.SetBool(name, (bool)(object)value);
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Processes the Force input queue if it exists.
    /// </summary>
    private void ProcessForceInputQueue()
    {
        if(m_forcedQueue.Count > 0)
        {
			if(m_animator == null)
			{
				m_animator = gameObject.GetComponentInChildren<Animator>();
			}			
			if(m_animator == null)
			{
				return;
			}


            foreach (var pair in m_forcedQueue)
            {
                if (pair.Value is float)
                {
                    m_animator.SetFloat(pair.Key, (float)pair.Value);
                }
                else if (pair.Value is int)
                {
                    m_animator.SetInteger(pair.Key, (int)pair.Value);
                }
                else if (pair.Value is bool)
                {
                    m_animator.SetBool(pair.Key, (bool)pair.Value);
                }
                else
                {
                    continue;
                }
            }

            m_forcedQueue.Clear();
        }
    }

    /// <summary>
    /// debug function for checking on the animations with key value input.
    /// </summary>
    private void DebugAnimations()
    {
        if (Input.GetKeyDown(KeyCode.W))
        {
            m_animator.SetBool("Ascend", true);
        }
        else if (Input.GetKeyUp(KeyCode.W))
        {
            m_animator.SetBool("Ascend", false);
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            m_animator.SetBool("Descend", true);
        }
        else if (Input.GetKeyUp(KeyCode.S))
        {
            m_animator.SetBool("Descend", false);
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            m_animator.SetBool("Meelee", true);
        }
        else if (Input.GetKeyUp(KeyCode.D))
        {
            m_animator.SetBool("Meelee", false);
        }

        if (Input.GetKeyDown(KeyCode.Q))
        {
            m_animator.SetBool("GutHit", true);
        }
        else if (Input.GetKeyUp(KeyCode.Q))
        {
            m_animator.SetBool("GutHit", false);
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
            m_animator.SetBool("Shoot", true);
        }
        else if (Input.GetKeyUp(KeyCode.A))
        {
            m_animator.SetBool("Shoot", false);
        }
    }



    /// <summary>
    /// Fires each rule list registered for the event once, then unregisters it. Returns false when
    /// nothing is registered or there is no RulesHandle, leaving the entry in place.
    /// </summary>
    public bool TriggerRegisteredRulesCallback(string eventName)
    {
        bool found = false;
        if (m_registeredRulesCallbacks.ContainsKey(eventName))
        {
            RulesHandle rh = gameObject.GetComponent<RulesHandle>();
            if (rh != null)
            {
                var list = m_registeredRulesCallbacks[eventName];
                for(int i = 0; i < list.Count; ++i)
                {
                    rh.FireEventOnRuleList(eventName, list[i]);
                }
                m_registeredRulesCallbacks.Remove(eventName);
                found = true;
            }
        }
        return found;
    }
}
