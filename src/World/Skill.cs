/*
 * Base class for timed skills owned by a world object, with a factory that picks the subclass from
 * the skill type. DoSkill starts a skill by loading its prepare time and duration, runs the
 * OnSkill hook at once and reports the activation. Update must then be called each tick: it runs
 * down the prepare time first and the duration after it, and it calls OnSkillFinished and reports
 * the end once the duration reaches zero. Subclasses override the hooks and the bonus getters.
 */
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.World
{
  public class Skill
  {
    protected WorldEngine worldEngine;

    protected WorldObject owner;

    protected SkillData data;

    /// <summary>
    /// Counts down only after remainPrepareTime has reached zero; the skill is active while this
    /// value is positive.
    /// </summary>
    protected float remainDuration;

    /// <summary>
    /// While this is positive, the duration is frozen and GetBonusMovementSpeed returns 0.
    /// </summary>
    protected float remainPrepareTime;

    protected Context context
    {
      get
      {
        return this.worldEngine.Context;
      }
    }

    protected ILoggerHandler logger
    {
      get
      {
        return this.context.GetInstance<ILoggerHandler>(true);
      }
    }

    /// <summary>
    /// Looked up from the context on each access; callers check it for null before notifying.
    /// </summary>
    protected ICombatEventHandler gameEventHandler
    {
      get
      {
        return this.context.GetInstance<ICombatEventHandler>(true);
      }
    }

    protected ApoRandom apoRandom
    {
      get
      {
        return this.context.GetInstance<ApoRandom>(true);
      }
    }

    public Skill(WorldEngine worldEngine, WorldObject owner, SkillData skillData)
    {
      this.worldEngine = worldEngine;
      this.owner = owner;
      this.data = skillData;
    }

    /// <summary>
    /// For example, with Duration 5, PrepareTime 1 and 0.5-second ticks, two ticks use up the
    /// preparation and ten more bring the duration to 0, so OnSkillFinished runs on the twelfth
    /// tick. It runs only once, because IsActivated is false afterward. Preparation time that
    /// overshoots below zero is not carried into the duration.
    /// </summary>
    public virtual void Update(float deltaSeconds)
    {
      bool isPreparing = this.remainPrepareTime > 0f;
      if (isPreparing)
      {
        this.remainPrepareTime -= deltaSeconds;
      }
      else
      {
        bool isActive = this.IsActivated();
        if (isActive)
        {
          this.remainDuration -= deltaSeconds;
          bool isFinished = this.remainDuration <= 0f;
          if (isFinished)
          {
            this.OnSkillFinished();
            bool hasHandler = this.gameEventHandler != null;
            if (hasHandler)
            {
              this.gameEventHandler.OnFinishSkillInPawn(this.owner, this);
            }
          }
        }
      }
    }

    /// <summary>
    /// OnSkill runs immediately, before the preparation time has passed. With a Duration of 0 or
    /// less, the skill never becomes active and OnSkillFinished is never called. Calling this again
    /// while the skill is active restarts both timers.
    /// </summary>
    public void DoSkill()
    {
      this.remainDuration = this.data.Duration;
      this.remainPrepareTime = this.data.PrepareTime;
      // A pawn owner stops attacking only when there is a preparation phase.
      bool shouldStopAttack = this.remainPrepareTime > 0f && this.owner.IsPawn();
      if (shouldStopAttack)
      {
        Pawn pawn = (Pawn)this.owner;
        pawn.StopAttack();
      }
      this.OnSkill();
      bool hasHandler = this.gameEventHandler != null;
      if (hasHandler)
      {
        this.gameEventHandler.OnActiveSkillInPawn(this.owner, this);
      }
    }

    protected virtual void OnSkill()
    {
    }

    protected virtual void OnSkillFinished()
    {
    }

    public SkillType GetSkillType()
    {
      return this.data.SkillType;
    }

    public bool IsActivated()
    {
      return this.remainDuration > 0f;
    }

    public float GetRemainDuration()
    {
      return this.remainDuration;
    }

    /// <summary>
    /// Returns 0 during preparation and 1 at all other times, including when no skill is active.
    /// </summary>
    public virtual float GetBonusMovementSpeed()
    {
      bool isPreparing = this.remainPrepareTime > 0f;
      float result;
      if (isPreparing)
      {
        result = 0f;
      }
      else
      {
        result = 1f;
      }
      return result;
    }

    public virtual float GetBonusAttackSpeed()
    {
      return 1f;
    }

    public virtual float GetBonusDamage()
    {
      return 1f;
    }

    public virtual float GetDamageResistance()
    {
      return 0f;
    }

    public SkillData GetSkillData()
    {
      return this.data;
    }

    /// <summary>
    /// Skill types without a case here get a plain Skill, whose hooks do nothing and whose getters
    /// return the base values above.
    /// </summary>
    public static Skill CreateSkill(WorldEngine worldEngine, WorldObject owner, SkillData skillData)
    {
      Skill result = null;
      SkillType skillType = skillData.SkillType;
      switch (skillType)
      {
        case SkillType.Frenzy:
        {
          result = new FrenzySkill(worldEngine, owner, skillData);
          break;
        }
        case SkillType.SummonPhantom:
        {
          result = new SummonPhantomSkill(worldEngine, owner, skillData);
          break;
        }
        case SkillType.DamageResistance:
        {
          result = new DamageResistanceSkill(worldEngine, owner, skillData);
          break;
        }
        case SkillType.LifeSteal:
        {
          result = new LifeStealSkill(worldEngine, owner, skillData);
          break;
        }
        case SkillType.Cloaking:
        {
          result = new CloakingSkill(worldEngine, owner, skillData);
          break;
        }
        case SkillType.DoubleAttack:
        {
          result = new DoubleAttackSkill(worldEngine, owner, skillData);
          break;
        }
        case SkillType.Invincibility:
        {
          result = new InvincibilitySkill(worldEngine, owner, skillData);
          break;
        }
        case SkillType.FrenzyToTarget:
        {
          result = new FrenzyToTargetSkill(worldEngine, owner, skillData);
          break;
        }
        default:
        {
          result = new Skill(worldEngine, owner, skillData);
          break;
        }
      }
      return result;
    }

    /// <summary>
    /// Always true in the base class; subclasses may override it.
    /// </summary>
    public virtual bool Available()
    {
      return true;
    }
  }
}
