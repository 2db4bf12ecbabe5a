/*
 * Owns the lab toys: pooled mushrooms and flowers, and a single ball. Static lists of mushroom
 * infos and flower positions outlive this instance, so a later Setup rebuilds the same layout,
 * then tops up to at least one mushroom of each size and two flowers. Footsteps reported through
 * OnCharacterFootstep trigger a mushroom or hand a flower to the plant and drop it from the saved
 * lists. AddToyFromWetness queues a spawn that Tick carries out one second later, and
 * GetClosestToy finds the nearest live toy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ToyManager : SingleUpdateManagedBehaviour<ToyManager>, ISetuppable, ITickable
{
	public Vector2 minMaxToySpawnX;
	public Vector2 minMaxToySpawnY;
	
	public StrengthBasedParticleSystem ballHitParticles;
	public StrengthBasedParticleSystem flowerPickupParticles;
	
	public GameObject smallMushroom;
	public GameObject mediumMushroom;
	public GameObject largeMushroom;
	
	public GameObject attachingFlower;
	
	public GameObject ball;
	private PotatoBall _ball;
	
	public Cistern cistern;

	private ReusePool<ExplodingMushroom> _smallMushrooms;
	private ReusePool<ExplodingMushroom> _mediumMushrooms;
	private ReusePool<ExplodingMushroom> _largeMushrooms;
	
	private List<ExplodingMushroom> _instantiatedMushrooms = new List<ExplodingMushroom>();

	/// <summary>
	/// Static, so recorded mushrooms persist across scene loads; only randomly placed or
	/// wetness-spawned mushrooms are added.
	/// </summary>
	private static List<MushroomInfo> mushroomInfos = new List<MushroomInfo>();
	
	private ReusePool<AttachingFlower> _flowers;
	private List<AttachingFlower> _instantiatedFlowers = new List<AttachingFlower>();
	/// <summary>
	/// Flowers not yet picked up; a pick-up removes them here, while FreeAttachingFlower removes
	/// them from the instantiated list.
	/// </summary>
	private List<AttachingFlower> _availableFlowers = new List<AttachingFlower>();
	
	private static List<Vector3> flowerPositions = new List<Vector3>();
	
	private float _nextToySpawnDelay;
	private Vector3 _nextToySpawnPosition;

	private struct MushroomInfo
	{
		public Vector3 position;
		public ExplodingMushroom.Size size;
	}
	
	private Camera _cam;
	/// <summary>
	/// Toys added within 0.5 s of setup appear silently and without animation.
	/// </summary>
	private float _setupTime;
	
	public void Setup()
	{
		_setupTime = Time.time;
		
		// One pool per size; each factory instantiates the prefab inactive, ready for the Add
		// methods to place and activate.
		_smallMushrooms = new ReusePool<ExplodingMushroom>(1, 20,	() => InstantiateMushroomForSize(ExplodingMushroom.Size.Small));
		_mediumMushrooms = new ReusePool<ExplodingMushroom>(1, 1, 	() => InstantiateMushroomForSize(ExplodingMushroom.Size.Medium));
		_largeMushrooms = new ReusePool<ExplodingMushroom>(1, 1, 	() => InstantiateMushroomForSize(ExplodingMushroom.Size.Large));
		_flowers = new ReusePool<AttachingFlower>(3, 6,				() =>
			{
				AttachingFlower flower = Instantiate(attachingFlower).GetComponent<AttachingFlower>();
				flower.gameObject.SetActive(false);
				return flower;
			});
		
		// Instantiate previously seen mushrooms
		for (int i = 0; i < mushroomInfos.Count; i++)
		{
			// Restored entries are not re-added to the info list, which avoids duplicating them.
			AddMushroomAtPosition(mushroomInfos[i].position, mushroomInfos[i].size);
		}
		
		if (!MushroomOfSizeExists(ExplodingMushroom.Size.Small))
		{
			AddMushroomAtRandomPosition(ExplodingMushroom.Size.Small);
		}
		
		if (!MushroomOfSizeExists(ExplodingMushroom.Size.Medium))
		{
			AddMushroomAtRandomPosition(ExplodingMushroom.Size.Medium);
		}
		
		if (!MushroomOfSizeExists(ExplodingMushroom.Size.Large))
		{
			AddMushroomAtRandomPosition(ExplodingMushroom.Size.Large);
		}

		// Instantiate previously seen flowers
		for (int i = 0; i < flowerPositions.Count; i++)
		{
			AddFlowerAtPosition(flowerPositions[i]);
		}

		// Add a couple flowers if we need to
		while (_instantiatedFlowers.Count < 2)
		{
			// Each call adds one flower, since the cap of 6 cannot be reached while fewer than 2
			// exist.
			AddFlowerAtRandomPosition();
		}
		
		AddBallAtRandomPosition();

		GameManager.Instance.currentSceneController.particleSystemHub.mushroomExplostionParticles.Setup("mushroom explosion");
		_cam = Camera.main;
		flowerPickupParticles.Setup("flower_pickup");
		ballHitParticles.Setup("ball_hit");
	}

	
	private ExplodingMushroom InstantiateMushroomForSize(ExplodingMushroom.Size size)
	{
		ExplodingMushroom mushroom;
		
		switch (size)
		{
			case ExplodingMushroom.Size.Small:
				mushroom = Instantiate(smallMushroom).GetComponent<ExplodingMushroom>();
				break;
			
			case ExplodingMushroom.Size.Medium:
				mushroom = Instantiate(mediumMushroom).GetComponent<ExplodingMushroom>();
				break;
			
			case ExplodingMushroom.Size.Large:
				mushroom = Instantiate(largeMushroom).GetComponent<ExplodingMushroom>();
				break;
			
			default:
				throw new ArgumentOutOfRangeException();
		}
		
		// Setup runs here so the cached transform exists before any trigger check.
		mushroom.Setup();
		mushroom.gameObject.SetActive(false);
		
		return mushroom;
	}


	private ExplodingMushroom GetMushroomForSize(ExplodingMushroom.Size size)
	{		
		switch (size)
		{
			case ExplodingMushroom.Size.Small:
				return _smallMushrooms.GetRetainedReusable();
			
			case ExplodingMushroom.Size.Medium:
				return _mediumMushrooms.GetRetainedReusable();
			
			case ExplodingMushroom.Size.Large:
				return _largeMushrooms.GetRetainedReusable();
			
			default:
				throw new ArgumentOutOfRangeException();
		}
	}


	private static bool MushroomOfSizeExists(ExplodingMushroom.Size size)
	{
		for (int i = 0; i < mushroomInfos.Count; i++)
		{
			if (mushroomInfos[i].size == size)
			{
				return true;
			}
		}
		
		return false;
	}
	

	private void AddMushroomAtRandomPosition(ExplodingMushroom.Size size)
	{
		Vector3 randomPos = GetRandomPositionOnTable();
		AddMushroomAtPosition(randomPos, size, true);
	}
	
	
	private void AddMushroomAtPosition(Vector3 position, ExplodingMushroom.Size size, bool addToInfoList = false)
	{
		// Caps live mushrooms at 20; extra requests are dropped, including their info entry.
		if (_instantiatedMushrooms.Count >= 20)
		{
			return;
		}
		
		ExplodingMushroom mushroom = GetMushroomForSize(size);
		mushroom.transform.position = position;
		mushroom.gameObject.SetActive(true);
		_instantiatedMushrooms.Add(mushroom);
		
		// Appear sound and animation play only once setup is half a second past and the spot is on
		// camera.
		if (_setupTime < Time.time - 0.5f && _cam.IsPositionWithinFrustum(position))
		{
			AudioManager.PlayEffect(AudioHub.lab.labToyAppears, position);
			mushroom.Appear();
		}
		
		if (addToInfoList)
		{
			mushroomInfos.Add(new MushroomInfo
			{
				position = position,
				size = size
			});
		}
	}


	private void AddFlowerAtRandomPosition()
	{
		Vector3 randomPosition = GetRandomPositionOnTable();
		AddFlowerAtPosition(randomPosition, true);
	}


	private void AddFlowerAtPosition(Vector3 position, bool addToInfoList = false)
	{
		if (_instantiatedFlowers.Count >= 6)
		{
			return;
		}
		
		AttachingFlower flower = _flowers.GetRetainedReusable();
		
		flower.transform.position = position;
		flower.gameObject.SetActive(true);
		
		_instantiatedFlowers.Add(flower);
		_availableFlowers.Add(flower);
		
		flower.Setup();

		if (_setupTime < Time.time - 0.5f && _cam.IsPositionWithinFrustum(position))
		{
			AudioManager.PlayEffect(AudioHub.lab.labToyAppears, position);
		}
		
		if (addToInfoList)
		{
			flowerPositions.Add(position);
		}
	}


	private void AddBallAtRandomPosition()
	{
		Vector3 randomPos = GetRandomPositionOnTable();
		// Ball z is clamped to 6..max spawn z.
		randomPos.z = Mathf.Clamp(randomPos.z, 6, minMaxToySpawnY.y);
		AddBallAtPosition(randomPos);
	}


	private void AddBallAtPosition(Vector3 position)
	{
		_ball = Instantiate(ball, position, Quaternion.identity).GetComponent<PotatoBall>();
	}
	
	
	/// <summary>
	/// Picks a random x,z in the spawn ranges and raycasts down from height 5 onto the floor layer.
	/// A spot within 2 units of a saved toy is rerolled recursively up to 20 times, after which the
	/// last hit is used anyway; a miss returns a fixed fallback point.
	/// </summary>
	private Vector3 GetRandomPositionOnTable(int stackIndex = 0)
	{
		// Get random X and Z values for position
		Vector3 groundPos = new Vector3(UnityEngine.Random.Range(minMaxToySpawnX.x, minMaxToySpawnX.y), 5, UnityEngine.Random.Range(minMaxToySpawnY.x, minMaxToySpawnY.y));
		
		// Try and hit the ground
		if (Mathf.Abs(groundPos.x) < 3 && groundPos.z < 7.5f)
		{
			// Spots with |x| < 3 and z < 7.5 are pushed back to z 7.5 or more, e.g. (1, 5, 4) gets
			// a new z in 7.5..max.
			groundPos.z = UnityEngine.Random.Range(7.5f, minMaxToySpawnY.y);
		}
		
		RaycastHit groundHit = new RaycastHit();
		Ray ray = new Ray(groundPos, Vector3.down);
		
		if (Physics.Raycast(ray, out groundHit, 200, SingleBehaviour<CollisionManager>.Instance.floorLayerMask))
		{	
			if (!CanSpawnAt(groundHit.point) && stackIndex < 20)
			{
				return GetRandomPositionOnTable(++stackIndex);
			}
			
			return groundHit.point;
		}
		
		return new Vector3(10, 0, 5);
	}


	private bool CanSpawnAt(Vector3 position)
	{
		for (int i = 0; i < mushroomInfos.Count; i++)
		{
			MushroomInfo info = mushroomInfos[i];
			
			// Check distance from mushrooms
			Vector3 offset = info.position - position;
			
			// Squared lengths avoid a square root; 2*2 means a 2-unit clearance.
			if (offset.sqrMagnitude < 2.0f * 2.0f)
			{
				return false;
			}
		}
		
		// Check distance from flowers
		for (int i = 0; i < flowerPositions.Count; i++)
		{
			if ((flowerPositions[i] - position).sqrMagnitude < 2.0f * 2.0f)
			{
				return false;
			}
		}
		
		return true;
	}


	public void AddToyFromWetness(Vector3 position)
	{
		// While a spawn is pending, further calls are ignored, so only the first position within
		// the delay is used.
		if (_nextToySpawnDelay > 0)
		{
			return;
		}
		
		_nextToySpawnDelay = 1.0f; // Don't spawn anything else for a bit
		_nextToySpawnPosition = position;
	}


	public GameObject GetClosestToy(Vector3 position, float minDist)
	{
		// minDist doubles as the search radius and shrinks to each closer hit, so later candidates
		// must beat the best so far.
		GameObject closestObject = null;
		
		for (int i = 0; i < _instantiatedMushrooms.Count; i++)
		{
			float distance = Vector3.Distance(_instantiatedMushrooms[i].transform.position, position);
		
			if (distance < minDist)
			{
				minDist = distance;
				closestObject = _instantiatedMushrooms[i].gameObject;
			}
		}
		
		for (int i = 0; i < _availableFlowers.Count; i++)
		{
			if (_availableFlowers[i].Available())
			{
				float distance = Vector3.Distance(_availableFlowers[i].transform.position, position);
			
				if (distance < minDist)
				{
					minDist = distance;
					closestObject = _availableFlowers[i].gameObject;
				}
			}
		}
		
		// The ball is checked last against the narrowed distance and wins only if strictly closer.
		if (Vector3.Distance(position, _ball.transform.position) < minDist)
		{
			closestObject = _ball.gameObject;
		}
		
		return closestObject;
	}
	
	public void OnCharacterFootstep(Vector3 position, CharacterPlant character)
	{
		// Off-screen footsteps trigger nothing.
		if (!_cam.IsPositionWithinFrustum(position))
		{
			return;
		}
		
		for (int i = 0; i < _instantiatedMushrooms.Count; i++)
		{
			if (_instantiatedMushrooms[i].CheckForTrigger(position))
			{
				// Only the first triggered toy fires per footstep; returning also stops the loop
				// from running past the removed index.
				_instantiatedMushrooms[i].ExplosionBoost(character);
				_instantiatedMushrooms[i].Unretain();
				_instantiatedMushrooms[i].gameObject.SetActive(false);
				_instantiatedMushrooms.RemoveAt(i);
				
				mushroomInfos.RemoveAt(i); // Removing from our info list so it doesn't get reinstantiated next level
				
				return;
			}
		}
		
		for (int i = 0; i < _availableFlowers.Count; i++)
		{
			if (_availableFlowers[i].Available() && _availableFlowers[i].CheckForTrigger(position))
			{
				// The flower stays in the instantiated list until FreeAttachingFlower; only its
				// availability entry and saved position go here.
				_availableFlowers[i].TryAttachToPlant(character);
				_availableFlowers.RemoveAt(i);
				flowerPositions.RemoveAt(i);
				
				flowerPickupParticles.Play(position, Quaternion.identity, 1);
				
				return;
			}
		}
	}


	public void FreeAttachingFlower(AttachingFlower attachingFlower)
	{
		_instantiatedFlowers.Remove(attachingFlower);
	}
	
	
	public void Tick()
	{
		if (_nextToySpawnDelay > 0)
		{
			_nextToySpawnDelay -= Time.deltaTime;

			// Spawns once, on the frame the delay drops below zero; a blocked spot cancels the
			// spawn rather than retrying.
			if (_nextToySpawnDelay < 0)
			{
				if (!CanSpawnAt(_nextToySpawnPosition))
				{
					return;
				}
				
				// 80% chance of spawning a mushroom, 20% for a flower (don't ask, just playtesting)
				if (UnityEngine.Random.value < 0.8f)
				{
					AddMushroomAtPosition(_nextToySpawnPosition, ExplodingMushroom.Size.Small, true);
				}
				else
				{
					AddFlowerAtPosition(_nextToySpawnPosition, true);
				}
			}
		}
	}
}
