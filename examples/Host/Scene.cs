// The start's scene: the objects and prefabs the engine would load, built in code. Blank placeholders stand for art and sound.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Scene {
	/// <summary>
	/// The one quad mesh and the one blank material are shared by every model and renderer made
	/// here; Build fills in the quad's geometry.
	/// </summary>
	static readonly Mesh quad = new Mesh();
	static readonly Material blank = new Material();
	/// <summary>
	/// Layer numbers are looked up once and reused for every tile and projectile prefab.
	/// </summary>
	static readonly int levelLayer = LayerMask.NameToLayer("LevelCollider");
	static readonly int bulletLayer = LayerMask.NameToLayer("Bullet");

	// The map: 0 floor, 1 wall, 2 respawn point, 3 weapon spawn point.
	static readonly string[] map = {
		"111111111111",
		"120000000021",
		"100030000001",
		"100000110001",
		"100000000001",
		"100100003001",
		"100100000001",
		"100000000001",
		"103000011001",
		"100000000001",
		"120000000021",
		"111111111111",
	};

	/// <summary>
	/// Outside prefab making, new objects start switched off, so callers can wire components first
	/// and switch them on later. While makingPrefabs is set, objects are left as they are.
	/// </summary>
	static GameObject Obj(string name, Transform parent, float x = 0, float y = 0, float z = 0) {
		var go = new GameObject(name);
		if (!FrameLoop.makingPrefabs) go.SetActive(false);
		if (parent) go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}
	/// <summary>
	/// Children are always switched on, so whether they run depends only on their parent.
	/// </summary>
	static GameObject Child(string name, GameObject parent, float x = 0, float y = 0, float z = 0) {
		GameObject go = Obj(name, parent.transform, x, y, z);
		go.SetActive(true);
		return go;
	}
	static AudioClip Clip(string name, float length = 0.3f) { return AudioClip.Create(name, length); }
	/// <summary>
	/// Every renderer gets the shared blank material.
	/// </summary>
	static T Renderer<T>(GameObject go) where T : Renderer {
		T r = go.AddComponent<T>();
		r.sharedMaterial = blank;
		return r;
	}
	/// <summary>
	/// Gives the object the shared quad as its model and returns the renderer so callers can keep
	/// it.
	/// </summary>
	static MeshRenderer Model(GameObject go) {
		go.AddComponent<MeshFilter>().sharedMesh = quad;
		return Renderer<MeshRenderer>(go);
	}
	static Light Light(GameObject go, float intensity, float range) {
		Light l = go.AddComponent<Light>();
		l.intensity = intensity;
		l.range = range;
		return l;
	}
	/// <summary>
	/// Each particle system gets a lifetime of 0.5; only duration and looping vary.
	/// </summary>
	static ParticleSystem Particles(GameObject go, float duration, bool loop) {
		ParticleSystem p = go.AddComponent<ParticleSystem>();
		p.duration = duration;
		p.loop = loop;
		p.startLifetime = 0.5f;
		return p;
	}
	static Rigidbody Body(GameObject go, bool gravity) {
		Rigidbody r = go.AddComponent<Rigidbody>();
		r.useGravity = gravity;
		return r;
	}
	static SphereCollider Sphere(GameObject go, float radius, bool trigger = false) {
		SphereCollider c = go.AddComponent<SphereCollider>();
		c.radius = radius;
		c.isTrigger = trigger;
		return c;
	}
	static BoxCollider Box(GameObject go, Vector3 center, Vector3 size) {
		BoxCollider c = go.AddComponent<BoxCollider>();
		c.center = center;
		c.size = size;
		return c;
	}

	/// <summary>
	/// Build works in two phases. First it makes the prefabs with makingPrefabs set, then the scene
	/// objects that take those prefab transforms as fields or arguments, so the first phase must
	/// finish first.
	/// </summary>
	public static void Build() {
		// This is a flat 1 x 1 square in the x-z plane at y = 0, centred on the origin; triangles
		// 0-2-1 and 0-3-2 split it along the diagonal from corner 0 to corner 2.
		quad.vertices = new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(-0.5f, 0, 0.5f) };
		quad.triangles = new[] { 0, 2, 1, 0, 3, 2 };
		quad.RecalculateBounds();

		// Prefabs made between here and the reset below are not switched off by Obj.
		FrameLoop.makingPrefabs = true;
		Transform explosion = Explosion();
		// Each array has one slot per value 0 to 11 cast to WeaponType, so slot i belongs to
		// weapon (WeaponType)i.
		WeaponController[] weapons = new WeaponController[12];
		Transform[] projectilePools = new Transform[12];
		Transform[] pickupPools = new Transform[12];
		// The fireball pool holds 30 items and the eBola node pool 8; both get a NetworkView.
		Transform fireballPool = Pool("FireballPool", Fireball(), 30, true);
		Transform ebolaNodePool = Pool("EbolaNodePool", EbolaNode(), 8, true);
		for (int i = 0; i < 12; i++) {
			weapons[i] = Weapon((WeaponType)i);
			// Each type gets a projectile pool named after it, such as ShotgunProjectilePool with
			// 36 items from PoolSize, plus a pickup pool of 4.
			projectilePools[i] = Pool(((WeaponType)i) + "ProjectilePool", Projectile((WeaponType)i, explosion), PoolSize((WeaponType)i), true);
			pickupPools[i] = Pool(((WeaponType)i) + "PickupPool", Pickup((WeaponType)i), 4, true);
		}
		Transform player = Player();
		GameObject hud = Obj("HUD", null);
		hud.AddComponent<HUDController>();
		Transform gameNode = GameNode(hud.transform);
		// The position in this array is the tile id that Level stores for each map digit, so
		// reordering it changes what every digit builds.
		Transform[] tiles = { Tile("Floor", "Untagged", false), Tile("Wall", "Untagged", true), Tile("RespawnPoint", "Respawn", false), Tile("WeaponSpawnPoint", "WeaponSpawn", false) };
		GameObject decal = Obj("Decal", null);
		decal.AddComponent<Decal>();
		// From here on, Obj creates objects switched off.
		FrameLoop.makingPrefabs = false;

		var roots = new List<GameObject>();
		GameObject managers = Obj("Managers", null);
		roots.Add(managers);
		// The Managers root is switched on first; its children, created off, are switched on
		// together once all their fields are set.
		managers.SetActive(true);
		Child("SettingsHolder", managers).AddComponent<SettingsHolder>();
		GameObject characters = Obj("CharacterManager", managers.transform);
		// The character list holds the one player prefab.
		characters.AddComponent<CharacterManager>().characters = new[] { player };
		GameObject weaponManager = Obj("WeaponManager", managers.transform);
		WeaponManager manager = weaponManager.AddComponent<WeaponManager>();
		weaponManager.AddComponent<WeaponDispenser>();
		manager.weapons = weapons;
		manager.projectilePoolPrefabs = projectilePools;
		manager.weaponPoolPrefabs = pickupPools;
		manager.fireBallPoolPrefab = fireballPool;
		manager.ebolaNodePoolPrefab = ebolaNodePool;
		GameObject jukeBox = Obj("JukeBox", managers.transform);
		jukeBox.AddComponent<AudioSource>();
		jukeBox.AddComponent<JukeBox>().songs = new[] { Clip("Song A", 90), Clip("Song B", 120), Clip("Song C", 60) };
		Obj("ProjectileGroups", managers.transform).AddComponent<ProjectileGroups>();
		GameObject decals = Obj("DecalSystem", managers.transform);
		ObjectPool decalPool = decals.AddComponent<ObjectPool>();
		decalPool.itemPrefab = decal.transform;
		decalPool.size = 100;
		DecalSystem decalSystem = decals.AddComponent<DecalSystem>();
		decalSystem.material = blank;
		decalSystem.primaryColor = Color.black;
		MatchAnnouncer announcer = Obj("MatchAnnouncer", managers.transform).AddComponent<MatchAnnouncer>();
		announcer.matchStartingClip = Clip("Match starting", 2);
		announcer.takenTheLeadClip = Clip("Taken the lead", 2);
		announcer.lostTheLeadClip = Clip("Lost the lead", 2);
		// Every direct child of Managers is switched on, including SettingsHolder, which Child had
		// already switched on.
		foreach (Transform t in managers.transform) t.gameObject.SetActive(true);

		roots.Add(Obj("Pools", null));
		roots.Add(Menu(gameNode));
		roots.Add(Level(tiles));
		// The camera hangs 20 units above the centre of the 12 x 12 map, at x and z 5.5, halfway
		// across tiles 0 to 11. The 90-degree pitch points it straight down, and by Unity's
		// convention an orthographic size of 7 shows 14 units, a little more than the 12 rows.
		GameObject camera = Obj("Main Camera", null, 5.5f, 20, 5.5f);
		camera.tag = "MainCamera";
		camera.transform.rotation = Quaternion.Euler(90, 0, 0);
		camera.AddComponent<Camera>().orthographicSize = 7;
		roots.Add(camera);
		// The second camera starts disabled.
		GameObject surveillance = Obj("Surveillance Camera", null, 1, 6, 1);
		surveillance.tag = "SurveillanceCamera";
		surveillance.transform.rotation = Quaternion.Euler(45, 45, 0);
		surveillance.AddComponent<Camera>().enabled = false;
		roots.Add(surveillance);
		// The remaining roots are switched on together, only after all of them are built.
		foreach (GameObject root in roots) root.SetActive(true);
	}

	/// <summary>
	/// The menu gets the GameNode prefab and one child per screen; the spawn menu also carries a
	/// SpawnPopup with two text fields.
	/// </summary>
	static GameObject Menu(Transform gameNode) {
		GameObject menu = Obj("Menu", null);
		MenuHandler handler = menu.AddComponent<MenuHandler>();
		handler.gameNodePrefab = gameNode;
		handler.multiplayerMenu = Child("MultiplayerMenu", menu);
		handler.multiplayerLobby = Child("MultiplayerLobby", menu);
		handler.SpawnMenu = Child("SpawnMenu", menu);
		SpawnPopup popup = handler.SpawnMenu.AddComponent<SpawnPopup>();
		popup.caption = Child("Caption", handler.SpawnMenu).AddComponent<TextMesh>();
		popup.killerName = Child("KillerName", handler.SpawnMenu).AddComponent<TextMesh>();
		handler.pauseMenu = Child("PauseMenu", menu);
		handler.postGameScreen = Child("PostGameScreen", menu);
		handler.inGameScoreList = Child("ScoreList", menu).AddComponent<ScoreList>();
		return menu;
	}

	/// <summary>
	/// Fills the level's intermediate data from map: width 12 from the row length, height 12 from
	/// the row count, and one tile id per cell, with every rotation left at 0.
	/// </summary>
	static GameObject Level(Transform[] tiles) {
		GameObject level = Obj("Level", null);
		LevelBuilder builder = level.AddComponent<LevelBuilder>();
		level.AddComponent<LevelController>();
		builder.tiles = tiles;
		LevelIntermediaryData data = builder.data;
		data.width = map[0].Length;
		data.height = map.Length;
		data.tiles = new int[data.width * data.height];
		data.tileRotations = new int[data.tiles.Length];
		for (int y = 0; y < data.height; y++)
			for (int x = 0; x < data.width; x++) data.tiles[y * data.width + x] = map[data.height - 1 - y][x] - '0';
		return level;
	}

	static Transform Tile(string name, string tag, bool wall) {
		GameObject tile = Obj(name, null);
		tile.tag = tag;
		tile.layer = levelLayer;
		Model(tile);
		// A wall's box is 2 high and centred at y = 1, so it spans 0 to 2. Other tiles get a unit
		// box centred at y = -0.5, spanning -1 to 0, so its top is level with the floor.
		if (wall) Box(tile, new Vector3(0, 1, 0), new Vector3(1, 2, 1));
		else Box(tile, new Vector3(0, -0.5f, 0), Vector3.one);
		// Weapon spawn tiles also get a WeaponSpawn component and a blinking lamp 0.1 above the
		// tile.
		if (tag == "WeaponSpawn") {
			tile.AddComponent<WeaponSpawn>();
			GameObject lamp = Child("Lamp", tile, 0, 0.1f, 0);
			Light(lamp, 1, 2);
			lamp.AddComponent<BlinkingLight>();
		}
		return tile.transform;
	}

	/// <summary>
	/// The ObjectPool holds size copies of item; networked pools also get a NetworkView.
	/// </summary>
	static Transform Pool(string name, Transform item, int size, bool networked) {
		GameObject pool = Obj(name, null);
		if (networked) pool.AddComponent<NetworkView>();
		ObjectPool p = pool.AddComponent<ObjectPool>();
		p.itemPrefab = item;
		p.size = size;
		return pool.transform;
	}

	/// <summary>
	/// Projectile pool sizes: 36 for the shotgun, 40 for SAW and flame thrower, 20 for pistol,
	/// BullPuppy and volley gun, and 6 for every other type.
	/// </summary>
	static int PoolSize(WeaponType type) {
		switch (type) {
		case WeaponType.Shotgun: return 36;
		case WeaponType.SAW: case WeaponType.FlameThrower: return 40;
		case WeaponType.Pistol: case WeaponType.BullPuppy: case WeaponType.VolleyGun: return 20;
		default: return 6;
		}
	}

	static Transform Explosion() {
		GameObject e = Obj("Explosion", null);
		Light(e, 8, 10);
		e.AddComponent<AudioSource>();
		e.AddComponent<Explosion>();
		return e.transform;
	}

	/// <summary>
	/// The GameNode prefab keeps the HUD prefab passed in, and its BulletManager gets two pools
	/// made here without NetworkView: 20 bullet hits and 10 volley hits.
	/// </summary>
	static Transform GameNode(Transform hud) {
		GameObject node = Obj("GameNode", null);
		node.tag = "GameNode";
		node.AddComponent<NetworkView>();
		node.AddComponent<LevelMetadata>();
		node.AddComponent<SpawnMenu>();
		node.AddComponent<CleanUpOnDisconnect>();
		BulletManager bullets = node.AddComponent<BulletManager>();
		GameObject hit = Obj("BulletHit", null);
		hit.AddComponent<AudioSource>();
		BulletHitController hitController = hit.AddComponent<BulletHitController>();
		hitController.hitSounds = new[] { Clip("Hit") };
		hitController.ricochetSounds = new[] { Clip("Ricochet") };
		hitController.lifeTime = 1;
		bullets.bulletHitPoolPrefab = Pool("BulletHitPool", hit.transform, 20, false);
		GameObject volleyHit = Obj("VolleyBulletHit", null);
		Light(volleyHit, 2, 3);
		volleyHit.AddComponent<VolleyBulletHit>();
		bullets.volleyBulletPoolPrefab = Pool("VolleyBulletHitPool", volleyHit.transform, 10, false);
		GameNode game = node.AddComponent<GameNode>();
		game.HUDPrefab = hud;
		game.cameraChangeTimeout = 5;
		return node.transform;
	}

	/// <summary>
	/// The player is a kinematic body without gravity, with a 0.8 x 2 x 0.8 box standing on the
	/// ground and two upper-arm children at height 1.2 that HandAnimator turns.
	/// </summary>
	static Transform Player() {
		GameObject p = Obj("Player", null);
		p.layer = LayerMask.NameToLayer("Player");
		p.AddComponent<NetworkView>();
		Body(p, false).isKinematic = true;
		Box(p, new Vector3(0, 1, 0), new Vector3(0.8f, 2, 0.8f));
		Model(p);
		p.AddComponent<CleanUpOnDisconnect>();
		HandAnimator hands = p.AddComponent<HandAnimator>();
		hands.leftUpperArm = Child("LeftUpperArm", p, -0.4f, 1.2f, 0.2f).transform;
		hands.rightUpperArm = Child("RightUpperArm", p, 0.4f, 1.2f, 0.2f).transform;
		p.AddComponent<PlayerController>();
		p.AddComponent<NetworkSerializer>();
		return p.transform;
	}

	/// <summary>
	/// Every weapon gets a model, a light, a spawn point and muzzle flash 0.6 ahead, and its
	/// sounds; the switch then sets its stats and adds its type-specific parts.
	/// </summary>
	static WeaponController Weapon(WeaponType type) {
		GameObject w = Obj(type.ToString(), null);
		Model(w);
		Light(w, 2, 4);
		WeaponController c = w.AddComponent<WeaponController>();
		c.weaponType = type;
		c.bulletSpawnPoint = Child("SpawnPoint", w, 0, 0, 0.6f).transform;
		c.spawnOffset = 0.1f;
		c.fireParticles = Particles(Child("MuzzleFlash", w, 0, 0, 0.6f), 0.1f, false);
		c.firingSound = Clip(type + " shot", 0.1f);
		c.reloadStartedSound = Clip(type + " reload");
		c.reloadDoneSound = Clip(type + " reloaded");
		c.emptyMagazineSound = Clip("Click", 0.1f);
		Transform spawn = c.bulletSpawnPoint;
		switch (type) {
		case WeaponType.Pistol:
			// Stats takes firing mode, fire rate, clip size, reload time, damage, range and bullet
			// speed in that order, so the pistol gets 4, 12, 1.5, 0.2, 20 and 40.
			Stats(c, FiringMode.Single, 4, 12, 1.5f, 0.2f, 20, 40);
			w.AddComponent<Pistol>();
			// The laser reaches 15 units and is red when idle and white on a target.
			LaserPointer laser = Child("Laser", w, 0, 0, 0.6f).AddComponent<LaserPointer>();
			laser.maxRange = 15;
			laser.lineRenderer = Renderer<LineRenderer>(laser.gameObject);
			laser.laserRayTransform = Child("Ray", laser.gameObject).transform;
			laser.pointerEffect = Child("Dot", laser.gameObject).transform;
			Light(laser.pointerEffect.gameObject, 1, 1);
			laser.idleStartColor = laser.idleEndColor = Color.red;
			laser.targetStartColor = laser.targetEndColor = Color.white;
			break;
		case WeaponType.Shotgun:
			Stats(c, FiringMode.Single, 1.5f, 6, 2.5f, 0.1f, 10, 30);
			// This must come after Stats, which sets maxSpread to 0.08; the other order would lose
			// the shotgun's 0.04.
			c.maxSpread = 0.04f;
			Shotgun shotgun = w.AddComponent<Shotgun>();
			shotgun.weaponController = c;
			shotgun.barrel = Child("Barrel", w).transform;
			break;
		case WeaponType.BullPuppy:
			Stats(c, FiringMode.Burst, 2, 24, 2, 0.15f, 25, 50);
			break;
		case WeaponType.SAW:
			Stats(c, FiringMode.Auto, 12, 100, 4, 0.08f, 20, 45);
			SAW saw = w.AddComponent<SAW>();
			saw.handle = Body(Child("Handle", w), false);
			saw.leg0 = Body(Child("Leg0", w), false);
			saw.leg1 = Body(Child("Leg1", w), false);
			break;
		case WeaponType.Rocketlauncher:
			Stats(c, FiringMode.Single, 1, 4, 3, 0.5f, 30, 10);
			w.AddComponent<HomingMissileLauncher>().missileSpawner = spawn;
			break;
		// Grenade and napalm launchers share stats and components.
		case WeaponType.GrenadeLauncher:
		case WeaponType.NapalmLauncher:
			Stats(c, FiringMode.Single, 1.5f, 6, 3, 0.3f, 10, 500);
			GrenadeLauncher launcher = w.AddComponent<GrenadeLauncher>();
			launcher.spawnPoint = spawn;
			launcher.rotatingBarrel = Child("Barrel", w).transform;
			break;
		case WeaponType.FlameThrower:
			Stats(c, FiringMode.Auto, 20, 200, 3, 0.05f, 8, 15);
			FlameThrower flame = w.AddComponent<FlameThrower>();
			flame.spawnPoint = spawn;
			flame.tipGlow = Light(Child("TipGlow", w, 0, 0, 0.6f), 0, 2);
			// The flame thrower reuses the controller's muzzle-flash particles.
			flame.fireParticles = c.fireParticles;
			break;
		case WeaponType.PlutoniumSlingshot:
			Stats(c, FiringMode.Single, 1, 1, 1.5f, 0.6f, 25, 30);
			PlutoniumSling sling = w.AddComponent<PlutoniumSling>();
			sling.slingBone = Child("SlingBone", w, 0, 0, 0.17f).transform;
			sling.spawner = spawn;
			break;
		case WeaponType.DiscThrower:
			Stats(c, FiringMode.Single, 1, 3, 2, 0.1f, 20, 600);
			DiscThrower disc = w.AddComponent<DiscThrower>();
			disc.spinningBlade = Child("SpinningBlade", w).transform;
			disc.leftCover = Child("LeftCover", w).transform;
			disc.rightCover = Child("RightCover", w).transform;
			disc.spawnPoint = spawn;
			break;
		case WeaponType.VolleyGun:
			Stats(c, FiringMode.Auto, 6, 30, 3, 1, 25, 60);
			w.AddComponent<VolleyGun>().barrelBone = Child("BarrelBone", w).transform;
			break;
		case WeaponType.eBola:
			Stats(c, FiringMode.Single, 0.5f, 2, 3, 1, 15, 300);
			EbolaGun ebola = w.AddComponent<EbolaGun>();
			ebola.spawnPoint = spawn;
			// There are two beam sources 0.1 to either side and two emitters with looping
			// particles.
			ebola.electricBeamSources = new[] { Child("BeamSourceL", w, -0.1f, 0, 0).transform, Child("BeamSourceR", w, 0.1f, 0, 0).transform };
			ebola.electricBeamEmitters = new Transform[2];
			for (int i = 0; i < 2; i++) {
				GameObject emitter = Child("BeamEmitter" + i, w);
				Particles(emitter, 1, true);
				ebola.electricBeamEmitters[i] = emitter.transform;
			}
			break;
		}
		return c;
	}

	/// <summary>
	/// Clip size also fills ammo, so a new weapon starts with a full magazine. Recoil, recovery
	/// speed and spread get shared values that callers may change afterwards.
	/// </summary>
	static void Stats(WeaponController c, FiringMode mode, float fireRate, int clip, float reload, float damage, float range, float speed) {
		c.firingMode = mode;
		c.fireRate = fireRate;
		c.clipSize = c.ammo = clip;
		c.reloadTime = reload;
		c.damage = damage;
		c.range = range;
		c.bulletSpeed = speed;
		c.recoil = 0.02f;
		c.recoilRecoverySpeed = 10;
		c.maxSpread = 0.08f;
	}

	/// <summary>
	/// Each projectile is on the bullet layer with an ObjectPoolItem. The switch adds components by
	/// type, and the default branch builds a plain Bullet for every type without its own case.
	/// </summary>
	static Transform Projectile(WeaponType type, Transform explosion) {
		GameObject p = Obj(type + "Projectile", null);
		p.layer = bulletLayer;
		p.AddComponent<ObjectPoolItem>();
		switch (type) {
		case WeaponType.Rocketlauncher:
			Model(p);
			Body(p, false);
			Sphere(p, 0.2f);
			HomingMissile missile = p.AddComponent<HomingMissile>();
			missile.speed = 8;
			missile.explosionEffectPrefab = explosion;
			missile.explosionSound = Clip("Explosion", 1);
			missile.tipLight = Light(Child("TipLight", p), 1, 2);
			missile.sparkParticles = Particles(Child("Sparks", p), 1, true);
			break;
		case WeaponType.GrenadeLauncher:
		case WeaponType.NapalmLauncher:
			Model(p);
			Light(p, 1, 2);
			p.AddComponent<AudioSource>();
			Body(p, true);
			Sphere(p, 0.15f);
			Grenade grenade = p.AddComponent<Grenade>();
			grenade.weaponType = type;
			grenade.lifeTime = 2;
			grenade.explosionEffectPrefab = explosion;
			grenade.explosionSound = Clip("Explosion", 1);
			grenade.bounceSound = Clip("Bounce", 0.1f);
			// Only the napalm grenade gets a debris prefab, and that prefab is this grenade
			// itself.
			if (type == WeaponType.NapalmLauncher) grenade.debrisPrefab = p.transform;
			break;
		case WeaponType.PlutoniumSlingshot:
			Model(p);
			Light(p, 1, 2);
			Particles(p, 1, true);
			p.AddComponent<AudioSource>().clip = Clip("Plutonium hum", 5);
			Box(p, Vector3.zero, new Vector3(0.033f, 0.033f, 0.6f));
			// The plutonium rod is also a Bullet, with the Plane child that Bullets adds.
			Bullets(p, type);
			p.AddComponent<PlutoniumRod>();
			break;
		case WeaponType.DiscThrower:
			Light(p, 1, 2);
			p.AddComponent<AudioSource>();
			Body(p, false);
			Sphere(p, 0.3f);
			DiscGunBlade blade = p.AddComponent<DiscGunBlade>();
			blade.bladeMesh = Child("Blade", p).transform;
			blade.bladeRenderer = Model(blade.bladeMesh.gameObject);
			blade.sparkParticles = Particles(Child("Sparks", p), 0.5f, false);
			blade.hitSound = Clip("Disc hit", 0.2f);
			blade.spinningSpeed = 720;
			break;
		case WeaponType.eBola:
			eBola ebola = p.AddComponent<eBola>();
			// eBola has two node slots and a bolt drawn by three meshes.
			ebola.nodes = new eBolanode[2];
			ebola.damage = 0.5f;
			ebola.floatingForce = 9.81f;
			GameObject bolt = Child("Bolt", p);
			ebola.bolt = bolt.AddComponent<LightningBoltController>();
			ebola.bolt.meshes = new LightningBoltMesh[3];
			for (int i = 0; i < 3; i++) {
				GameObject mesh = Child("BoltMesh" + i, bolt);
				mesh.AddComponent<MeshFilter>();
				Renderer<MeshRenderer>(mesh);
				ebola.bolt.meshes[i] = mesh.AddComponent<LightningBoltMesh>();
			}
			break;
		default:
			Bullet bullet = Bullets(p, type);
			if (type == WeaponType.FlameThrower) {
				FlameBullet flame = p.AddComponent<FlameBullet>();
				// One particle system serves both the Bullet and the FlameBullet.
				flame.fireParticles = bullet.particleSystem = Particles(Child("Flames", p), 0.5f, false);
				flame.plane = bullet.planeMesh;
				flame.setStuffOnFire = true;
			}
			if (type == WeaponType.VolleyGun) {
				// Volley bullets penetrate and carry their own NetworkView, unlike other plain
				// bullets.
				bullet.isPenetrating = true;
				p.AddComponent<NetworkView>();
				VolleyBullet volley = p.AddComponent<VolleyBullet>();
				volley.sparkParticles = Particles(Child("Sparks", p), 0.2f, true);
				volley.light = Light(p, 1, 2);
			}
			break;
		}
		return p.transform;
	}

	/// <summary>
	/// Adds the Bullet and a visible Plane child, whose transform becomes planeMesh.
	/// </summary>
	static Bullet Bullets(GameObject p, WeaponType type) {
		Bullet bullet = p.AddComponent<Bullet>();
		bullet.bulletType = type;
		GameObject plane = Child("Plane", p);
		plane.AddComponent<MeshFilter>();
		Renderer<MeshRenderer>(plane);
		plane.AddComponent<BulletPlane>();
		bullet.planeMesh = plane.transform;
		return bullet;
	}

	/// <summary>
	/// A falling fireball with a 0.1 collider and a separate 0.5 trigger child that points back to
	/// it.
	/// </summary>
	static Transform Fireball() {
		GameObject f = Obj("Fireball", null);
		f.layer = bulletLayer;
		f.AddComponent<ObjectPoolItem>();
		Body(f, true);
		Sphere(f, 0.1f);
		Fireball fireball = f.AddComponent<Fireball>();
		fireball.fireParticles = Particles(Child("Fire", f), 3, false);
		fireball.trailRenderer = Renderer<TrailRenderer>(f);
		GameObject trigger = Child("FireTrigger", f);
		Sphere(trigger, 0.5f, true);
		trigger.AddComponent<FireballTrigger>().fireBall = fireball;
		return f.transform;
	}

	static Transform EbolaNode() {
		GameObject n = Obj("EbolaNode", null);
		n.layer = bulletLayer;
		n.AddComponent<ObjectPoolItem>();
		Body(n, true);
		Sphere(n, 0.15f);
		Light(n, 1, 2);
		eBolanode node = n.AddComponent<eBolanode>();
		node.sparkParticles = Particles(Child("Sparks", n), 1, true);
		node.meshRenderer = Model(n);
		node.attachOnHit = true;
		return n.transform;
	}

	/// <summary>
	/// A pickup on the collectible layer with a 0.6 trigger sphere; its model renderer is kept on
	/// the CollectibleWeapon.
	/// </summary>
	static Transform Pickup(WeaponType type) {
		GameObject p = Obj(type + "Pickup", null);
		p.layer = LayerMask.NameToLayer("CollectibleWeapon");
		p.AddComponent<ObjectPoolItem>();
		Sphere(p, 0.6f, true);
		CollectibleWeapon weapon = p.AddComponent<CollectibleWeapon>();
		weapon.weaponType = type;
		weapon.modelRenderer = Model(p);
		return p.transform;
	}

	// Lists the live objects whose name holds the text, with their position and state.
	public static void Print(string text) {
		// An empty text matches every name, because Contains("") is true.
		foreach (GameObject go in Object.FindObjectsOfType(typeof(GameObject))) {
			if (!go.name.Contains(text)) continue;
			var line = new StringBuilder(go.name);
			Vector3 p = go.transform.position;
			line.AppendFormat(" at ({0:0.00}, {1:0.00}, {2:0.00})", p.x, p.y, p.z);
			// Each component adds at most one part, chosen by the first test that matches, so a
			// LineRenderer prints its line rather than "shown". A Transform adds its scale only
			// when that is not one, and a full pistol's controller adds " ammo:12/12".
			foreach (Component c in go.GetComponents<Component>()) {
				if (c is Light) line.AppendFormat(" light:{0} {1:0.00}/{2:0.00}", ((Light)c).enabled ? "on" : "off", ((Light)c).intensity, ((Light)c).range);
				else if (c is ParticleSystem) line.AppendFormat(" particles:{0} {1}", ((ParticleSystem)c).isPlaying ? "playing" : "stopped", ((ParticleSystem)c).particleCount);
				else if (c is AudioSource) line.AppendFormat(" audio:{0}{1}", ((AudioSource)c).isPlaying ? "playing " : "", ((AudioSource)c).lastPlayedOneShot ? ((AudioSource)c).lastPlayedOneShot.name : (((AudioSource)c).clip ? ((AudioSource)c).clip.name : ""));
				else if (c is LineRenderer) line.AppendFormat(" line:{0}->{1}", ((LineRenderer)c).positions[0], ((LineRenderer)c).positions[1]);
				else if (c is Renderer) line.Append(((Renderer)c).enabled ? " shown" : " hidden");
				else if (c is Rigidbody) line.AppendFormat(" velocity:{0}", ((Rigidbody)c).velocity);
				else if (c is TextMesh) line.AppendFormat(" text:\"{0}\"", ((TextMesh)c).text);
				else if (c is ObjectPoolItem) line.Append(((ObjectPoolItem)c).isActive ? " pooled:active" : " pooled:free");
				else if (c is PlayerController) line.AppendFormat(" health:{0:0.00}{1}{2} weapons:{3},{4}", ((PlayerController)c).health, ((PlayerController)c).isDead ? " dead" : "", ((PlayerController)c).isOnFire ? " burning" : "", (WeaponType)((PlayerController)c).weaponIDs[0], (WeaponType)((PlayerController)c).weaponIDs[1]);
				else if (c is WeaponController) line.AppendFormat(" ammo:{0}/{1}", ((WeaponController)c).ammo, ((WeaponController)c).clipSize);
				else if (c is GameNode) line.AppendFormat(" node:{0} kills:{1} deaths:{2} state:{3}", ((GameNode)c).playerName, ((GameNode)c).kills, ((GameNode)c).deaths, ((GameNode)c).gameState);
				else if (c is Transform && go.transform.localScale != Vector3.one) line.AppendFormat(" scale:{0}", go.transform.localScale);
			}
			Console.WriteLine(line);
		}
	}
}
