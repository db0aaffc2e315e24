using System.Collections.Generic;
using Rules.Objects;

namespace Rules
{
	/// <summary>
	/// Jump (lob) settings for each movement context, and the steps of each jump.
	/// </summary>
	public class MovementLobTuning : RuleObject
	{
		public class LobSequenceData
		{
		}

		public class MovementLob
		{
			public string context = string.Empty;
			public float height;
			public bool fixedHeight;
			public float maxSwipeSpeed;
			public bool jumpPackEnable;
			public float jumpPackAcceleration;
			public float jumpPackMaxVelocity;
			public float jumpPackMaxHeight;
			public float jumpPackMaxHeightCutoff;
			public List<LobSequenceData> sequence = new List<LobSequenceData>();
		}

		public List<MovementLob> movementLobList = new List<MovementLob>();

		/// <summary>
		/// The settings of that context (the first ones when none match) and their steps.
		/// </summary>
		public void Execute(string context, out MovementLob settings, out List<LobSequenceData> sequence)
		{
			settings = movementLobList.Find(l => l.context == context);
			if (settings == null && movementLobList.Count > 0)
				settings = movementLobList[0];
			sequence = (settings != null) ? settings.sequence : new List<LobSequenceData>();
		}
	}
}
