using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Extensions = Obbenor.Game.Util.Extensions;
using Obbenor.Game.World;
using Obbenor.Game.Assets;

namespace Obbenor.Game.Util {
  /// <summary>
  /// Neighbour masks use one bit per side: North 1, East 2, South 4, West 8, matching the up,
  /// right, down, left probe order in GetNeighbourWallBits.
  /// </summary>
  public class WallUtil {

    /// Wall prefab rotational donfigurations
    public const int None = 0;
    public const int North = 1;
    public const int East = 2;
    public const int South = 4;
    public const int West = 8;

    static Context context { get { return MainContext.Instance; } }
    static ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }

    public static AssetLink GetPrefabForWall(WorldObject wallObject, World.World world, WallPrefabData data) {
      int neighbourWallBits = GetNeighbourWallBits(wallObject, world);

      // Reduces the mask to its smallest rotation, so one prefab list covers all orientations;
      // e.g. East+South (6) rotates to 3, a corner.
      int rotations = GetLowestRotationalMatch(neighbourWallBits);

      if(rotations == 0) {
        return ChoosePrefabFromList(data.Island);
      } else if(rotations == 1) {
        return ChoosePrefabFromList(data.End);
      } else if(rotations == 5) {
        // 5 is North+South; the mask's North bit tells whether the run goes north-south or
        // east-west.
        return ChoosePrefabForStraight(wallObject, world, data, rotations, (neighbourWallBits & 1) != 0);
      } else if(rotations == 3) {
        return ChoosePrefabFromList(data.Corner);
      } else if(rotations == 7) {
        return ChoosePrefabFromList(data.TJunction);
      } else if(rotations == 15) {
        return ChoosePrefabFromList(data.Cross);
      } else {
        logger.LogError("Could not determine wall prefab");
        return null;
      }
    }


    /// <summary>
    /// Only distinguishes two orientations: any east or west neighbour turns the piece -90 degrees
    /// about Y, otherwise 0.
    /// </summary>
    public static UnityEngine.Vector3 GetEulerRotationForWallPrefab(WorldObject wallObject, World.World world, System.Predicate<Structure> additionalWallPresentCondition = null) {
      int neighbourWallBits = GetNeighbourWallBits(wallObject, world, additionalWallPresentCondition);

      int rotationY = 0;
      if((neighbourWallBits & East+West) != 0) {
        rotationY = 1;
      }

      var result = new UnityEngine.Vector3(0.0f, -90.0f * rotationY, 0.0f);

      return result;
    }


    /// <summary>
    /// Collects every wall sharing a row or column with the sample and returns the one nearest
    /// their average position. Throws if none match, because of the division and walls[0].
    /// </summary>
    public static Structure GetMiddleWallSegment(Vec2 sampleSegmentPosition, World.World world) {
      var wallObjects = world.GetStructures();

      List<Structure> walls = new List<Structure>(32);
      Vec2 center = Vec2.zero;

      while(wallObjects.MoveNext()) {
        var currentWall = wallObjects.Current;
        if(currentWall.HasTag(StructureTag.Wall) &&
          (sampleSegmentPosition.x == currentWall.Position.x ||
          sampleSegmentPosition.y == currentWall.Position.y)) {

          walls.Add(currentWall);
          center += currentWall.Position;
        }
      }

      center /= walls.Count;

      Structure closestToCenter = walls[0];
      for(int i = 1; i < walls.Count; ++i) {
        // Only the replacement candidate is checked with IsStructureCurrent; walls[0] is accepted
        // without that check.
        if((walls[i].Position - center).sqrMagnitude < (closestToCenter.Position - center).sqrMagnitude &&
          world.IsStructureCurrent(walls[i])) {

          closestToCenter = walls[i];
        }
      }

      return closestToCenter;
    }

    static System.Random rand = new System.Random();

    /// <summary>
    /// Determine which debris object to spawn when a wall is destroyed, given the wall vals and the additional wallPresent condition
    /// This is needed to determine what node the debris should spawn on. The debris node can't simply be cached, as the caller
    /// needs access to the destroyed wall value BEFORE it is removed to construct the world context. 
    /// </summary>
    public static UnityEngine.GameObject GetDebrisForDestroyedWall(Structure wall, World.World world, WallDebris wallDebris, System.Predicate<Structure> additionalWallPresentCondition = null) {
      UnityEngine.GameObject debrisGO = null;
      int neighbourWallBits = GetNeighbourWallBits(wall, world, additionalWallPresentCondition);

      // Debris arrays are indexed by level minus one, so the level must be at least 1 and no
      // larger than each array.
      int wallLvl = DataUtil.GetLevel(wall.Name);

      // A single neighbour picks a one-sided debris piece; masks with three or four neighbours, or
      // corners, use the between-intact-walls piece.
      if(neighbourWallBits == South || neighbourWallBits == East) {
        debrisGO = wallDebris.BrokenWallHoleLeftIntactWallRight[wallLvl-1];
      }
      else if(neighbourWallBits == North || neighbourWallBits == West) {
        debrisGO = wallDebris.BrokenWallHoleRightIntactWallLeft[wallLvl - 1];
      }
      else if(neighbourWallBits == North+South || neighbourWallBits == East+West) {
        debrisGO = wallDebris.BrokenWallBetweenIntactWalls[wallLvl - 1];
      }
      else if(neighbourWallBits == 0) {
        debrisGO = wallDebris.BrokenWallBetweenBrokenWalls[wallLvl - 1];
      }
      else {
        debrisGO = wallDebris.BrokenWallBetweenIntactWalls[wallLvl - 1];
      }

      UnityEngine.Vector3 rotation = GetEulerRotationForWallPrefab(wall, world, additionalWallPresentCondition);

      // For broken walls, give it a little variation
      if(neighbourWallBits == 0) {
        // Isolated debris gets a random Y rotation from 0 to 179 degrees.
        rotation.y = rand.Next(0, 180);
      }

      var result = UnityEngine.GameObject.Instantiate<UnityEngine.GameObject>(
        debrisGO, 
        Extensions.Vector3(wall.Position), 
        UnityEngine.Quaternion.Euler(rotation));

      return result;
    }

    /// <summary>
    /// Neighbours outside the world bounds count as absent; the optional predicate can veto a wall,
    /// e.g. to ignore one being destroyed.
    /// </summary>
    static int GetNeighbourWallBits(WorldObject wallObject, World.World world,
      System.Predicate<Structure> additionalWallPresentCondition = null) {

      int x, y;
      world.NavGrid.GetGridCoords(wallObject.Position, out x, out y);

      int result = 0; // None

      // Up, right, down, left
      int[] xOffsets = new int[] { 0, 1, 0, -1 };
      int[] yOffsets = new int[] { 1, 0, -1, 0 };
      for ( int i = 0; i < 4; i++ ) {

        if(x + xOffsets[i] < 0 || x + xOffsets[i] >= world.SizeX / 1 ||
           y + yOffsets[i] < 0 || y + yOffsets[i] >= world.SizeY / 1) {
          continue;
        }

        var square = world.NavGrid.GetSquareAtCoords(x + xOffsets[i], y + yOffsets[i]);
        bool wallPresent = square.OccupyingStructure != null && square.OccupyingStructure.IsWall();

        if(wallPresent && additionalWallPresentCondition != null) {
          wallPresent &= additionalWallPresentCondition(square.OccupyingStructure);
        }

        // Set the bit corresponding to this neighbour if it is a wall
        if(wallPresent) {
          result |= 1 << i;
        }
      }

      return result;
    }


    /// <summary>
    /// Rotates within four bits; e.g. value 9 (1001) by 1 gives 0x12, folded back to 0011 = 3.
    /// Count 4 returns the value unchanged.
    /// </summary>
    static int RotateLowerFourBitsLeft(int value, int count) {
      // Prevent misuse
      if(count > 4) {
        logger.LogError("Attempting to rotate more than 4 times");
        return 0;
      }

      int leftShiftedBy4 = value << count; // Shift the value left by the count
      return ((leftShiftedBy4 & 0x0F) | ((leftShiftedBy4 & 0xF0) >> 4)); // Put any lost bits back into the result, while masking off all but the 4 lowest bits
    }

    /// <summary>
    /// How many rotations (0-3) are needed for the provided bit set to match target?
    /// </summary>
    static int RotationsToMatch(int bitsToRotate, int target) {
      for(int i = 0; i < 4; ++i) {
        if(RotateLowerFourBitsLeft(bitsToRotate, i) == target) {
          return i;
        }
      }

      return -1;
    }
    
    /// <summary>
    /// Returns the set of input bits which match the input wall config in the fewest rotations
    /// </summary>
    static int GetLowestRotationalMatch(int wallBits) {
      for ( int i = 0; i < 16; ++i ) {
        if ( RotationsToMatch(i, wallBits) != -1) {
          return i;
        }
      }

      logger.LogError("No rotational match for input wall bits " + wallBits);
      return 0; // Should never get here
    }



    static AssetLink ChoosePrefabFromList(List<AssetLink> alternatives) {
      if (alternatives.Count == 0) {
        return null;
      }

      // System.Random.Next with an exclusive upper bound, so any index in the list can be picked.
      return alternatives[rand.Next(alternatives.Count)];
    }

    /// <summary>
    /// With the option on and at least two straights, a piece whose wall neighbours are all
    /// straights uses the alternate variant every third square along its run; otherwise the first.
    /// </summary>
    static AssetLink ChoosePrefabForStraight(WorldObject wallObject, World.World world, WallPrefabData data, int wallPrefabBits, bool isNorthSouth) {
      // Only some cultures support the First Straight prefab option
      if(!data.UseFirstStraightExceptForRuns || data.Straight.Count < 2) {
        return ChoosePrefabFromList(data.Straight);
      }

      int x, y;
      world.NavGrid.GetGridCoords(wallObject.Position, out x, out y);

      bool allNeighborsAreStraight = true;

      // Up, right, down, left
      int[] xOffsets = new int[] { 0, 1, 0, -1 };
      int[] yOffsets = new int[] { 1, 0, -1, 0 };
      for(int i = 0; i < 4; i++) {

        // Only care about non-diagonal tiles and those in the world
        if(x + xOffsets[i] < 0 || x + xOffsets[i] >= world.SizeX / 1 ||
           y + yOffsets[i] < 0 || y + yOffsets[i] >= world.SizeY / 1) {
          continue;
        }

        var square = world.NavGrid.GetSquareAtCoords(x + xOffsets[i], y + yOffsets[i]);
        if(square.OccupyingStructure != null && square.OccupyingStructure.IsWall()) {
          // This neighbor is a wall.
          // If it has the wrong set of bits, then it is not a straight.
          int neighbourBits = GetNeighbourWallBits(square.OccupyingStructure, world);
          int lowestRotationalMatchBits = GetLowestRotationalMatch(neighbourBits);

          if(lowestRotationalMatchBits != wallPrefabBits) {
            allNeighborsAreStraight = false;
            break;
          }
        }
      }

      // All the neighbors are straight, and this segment is at the right interval,
      // so it should use the alternate prefab variant
      if(allNeighborsAreStraight) {
        // Interval is measured on the grid coordinate along the run, so alternate pieces sit where
        // that coordinate is a multiple of 3.
        bool shouldBeInterval = isNorthSouth ? y % 3 == 0 : x % 3 == 0;

        if(shouldBeInterval) {
          return data.Straight[1];
        }
      }

      // By default, make a straight using the standard first-straight asset link
      return data.Straight[0];
    }
  }
}
