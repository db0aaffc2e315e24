using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs items one after another. startFunc fires when an item begins, and endFunc fires once more
/// than duration seconds have passed. The owner must call Update each frame.
/// </summary>
public class FunctionSequence
{
	public delegate void SequenceFunction();

	public class SequenceItem
	{
		public SequenceFunction startFunc;
		public SequenceFunction endFunc;
		public float duration;
		
		public SequenceItem(SequenceFunction startFunc, SequenceFunction endFunc, float duration)
		{
			this.startFunc = startFunc;
			this.endFunc = endFunc;
			this.duration = duration;
		}
	}
	
	SequenceItem m_currentFunctionSequence = null;
	float m_functionSequenceTimer;
	
	Queue<SequenceItem> m_functionSequenceQueue = new Queue<SequenceItem> ();

	public void Update ()
	{
		if (m_currentFunctionSequence != null) {
			m_functionSequenceTimer += Time.deltaTime;
			// The comparison is strict and is checked once per frame, so an item lasts at least
			// one frame past its duration, and a zero duration still waits a frame.
			if (m_currentFunctionSequence.duration < m_functionSequenceTimer) {
				// The timer resets to zero rather than carrying over the excess, so time overshoot
				// is not passed to the next item.
				m_functionSequenceTimer = 0f;
				
				// if there is an end function for the current sequence, call it
				if (m_currentFunctionSequence.endFunc != null) {
					m_currentFunctionSequence.endFunc.Invoke ();
				}
				
				m_currentFunctionSequence = null;
				// if there is another function sequence waiting, get that and start it up
				if (m_functionSequenceQueue.Count > 0) {
					m_currentFunctionSequence = m_functionSequenceQueue.Dequeue ();
					
					// if there is a start function for the new sequence, call it
					if (m_currentFunctionSequence.startFunc != null) {
						m_currentFunctionSequence.startFunc.Invoke ();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The first item starts at once, inside this call; later items wait in FIFO order.
	/// </summary>
	public void Queue(SequenceItem sequence)
	{
		// If a function sequence isn't currently running, start it up
		if (m_currentFunctionSequence == null)
		{
			m_currentFunctionSequence = sequence;
					
			if (m_currentFunctionSequence.startFunc != null) {
				m_currentFunctionSequence.startFunc.Invoke ();
			}
			
			m_functionSequenceTimer = 0.0f;
		}
		else // otherwise queue it up
		{
			m_functionSequenceQueue.Enqueue (sequence);
		}
	}
}
