namespace Obbenor.Game.AI
{
	using Obbenor.Game.IOC;
	using Obbenor.Game.Util;
	using Obbenor.Game.World;

	/// <summary>
	/// Base for per-object AI; Update runs every frame, but ThoughtUpdate only runs when the
	/// jittered timer expires.
	/// </summary>
	public abstract class AiController
	{
		public WorldObject AttackTarget {get; set;}
		public Weapon ActiveWeapon {get; private set;}
		public float BehaviourSpeedMultiplier {get; set;}
		public bool IsMindless {get; set;} // mindless controllers skip their thought updates
		public bool IsDazed {get; set;}
		public float ActionTimer { get; set; }
		
		// The WorldEngine in which this AI controller is operating
		protected WorldEngine worldEngine;
		
		// How much time between thought updates of pawns.
		private const float PawnThoughtUpdateInterval = 0.8f;
		
		// How much time between thought updates of buildings.
		private const float BuildingThoughtUpdateInterval = 0.1f;

		// How much time between thought updates of everything that is not a pawn.
		private const float FastUpdateInterval = 0.1f;

		/// <summary>
		/// Zero makes the first Update run a thought update at once.
		/// </summary>
		private float timeUntilThoughtUpdate = 0;
		
		// Expected time between thought updates, subject to some randomness.
		private float thoughtUpdateInterval = FastUpdateInterval;

		public AiController(WorldEngine worldEngine, WorldObject worldObject)
		{
			this.worldEngine = worldEngine;
			if (worldObject.IsPawn())
			{
				thoughtUpdateInterval = PawnThoughtUpdateInterval;
			}
			BehaviourSpeedMultiplier = 1;
			timeUntilThoughtUpdate = 0;
		}

		// Stuff which is always needed
		private Context context
		{
			get { return worldEngine.Context; }
		}
		
		private ApoRandom rand
		{
			get { return context.GetInstance<ApoRandom>(true); }
		}
		
		public virtual void Update(float deltaSeconds)
		{
			// Dropping a dead target happens every frame, not just on thought updates, so a dead
			// object is never kept as the attack target.
			if(AttackTarget != null && !AttackTarget.IsAlive())
				StopAttack();		// the target died
			
			timeUntilThoughtUpdate -= deltaSeconds;
			if (timeUntilThoughtUpdate <= 0)
			{
				// The timer is reset even for mindless controllers, so they keep the same schedule
				// without thinking.
				if(!IsMindless)
					ThoughtUpdate();
				SetTimeUntilControllerUpdate();
			}
		}

		protected virtual void ThoughtUpdate()
		{
			// Base class does nothing, subclasses decide what to do at each update.
		}
		
		public void StartAttack(WorldObject worldObject, Weapon weapon)
		{
			ActiveWeapon = weapon;
			AttackTarget = worldObject;
		}
		
		public void StopAttack()
		{
			ActiveWeapon = null;
			AttackTarget = null;
		}
		
		public void ScheduleThoughtUpdate()
		{
			// Any negative value makes the next Update think immediately, whatever deltaSeconds
			// is.
			timeUntilThoughtUpdate = -1;
		}
		
		// Want to make sure all controllers don't update at exact same time so we randomly
		// perturb the update timings by more or less 25% the update frequency 
		public void SetTimeUntilControllerUpdate()
		{
			// Factor ranges from 0.75 to 1.25; for a pawn at 0.8s the next update is 0.6s to 1.0s
			// away.
			timeUntilThoughtUpdate = (1f + ((rand.NextFloat() * 0.5f) - 0.25f)) * thoughtUpdateInterval;
		}
	}
}
