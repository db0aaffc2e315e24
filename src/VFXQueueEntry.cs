/*
 * Carries one deferred play request from QueueVFX to Update, drawn from a shared pool so entries
 * are reused rather than allocated each time. The nested creator builds new entries for the pool,
 * and Clear empties an entry for its next use.
 */
using UnityEngine;
using Rules;

public class VFXQueueEntry : IClearable
{
	static public ObjectPoolManager<VFXQueueEntry> pool = new ObjectPoolManager<VFXQueueEntry>(new Creator(), 32);
    public VFXTrigger _vfxTrigger;
	public Transform _target;
	public StatusInstance _status;
    public Vector3 _WorldSpaceCoord; 
	
	public VFXQueueEntry()
	{
		Clear();
	}
	
    public VFXQueueEntry(VFXTrigger vfxTrigger, Transform target, StatusInstance status, Vector3 WorldSpace)
    {
		_vfxTrigger = vfxTrigger;
		_target = target;
		_status = status;
        _WorldSpaceCoord = WorldSpace;
	}

	public override void Clear()
	{
		_vfxTrigger = null;
		_target = null;
		_status = null;
        _WorldSpaceCoord = Vector3.zero;
	}
	
	private class Creator : IObjectCreator<VFXQueueEntry>
	{
		public VFXQueueEntry Create()
		{
			return new VFXQueueEntry();
		}
	}
}
