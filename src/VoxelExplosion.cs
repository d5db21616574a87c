using UnityEngine;

public class VoxelExplosion : MonoBehaviour
{
  public GameObject prefab_particle;
  public int numParticles;
  // speed ranges (instead of a single minSpeed)
  public Vector3 minSpeeds, maxSpeeds;
  // max speed controls how far particles can travel
  // (limited so the explosion doesn't look crazy)
  // min speed controls how dense the particles are
  // (limited so there are no clumps)
  public float minMagnitude, maxMagnitude;
  // the time a particle can last
  public float minLifetime, maxLifetime;
  // controls how long it takes for particles to shrink into nonexistence
  public float shrinkTime;
  // controls how fast the speed increases (down)
  public float gravity;
  private struct particle
  {
    public GameObject gameObject;
    public Vector3 direction;
    public Vector3 startDirection;
    public float lifetime;
  }
  private particle[] particles;

  float age;
  bool active;

  void Start()
  {
    // ActivateAt and Deactivate index this array, so Start must have run before either is called.
    particles = new particle[numParticles];
    // create our particles
    for (int i = 0; i < numParticles; i++)
    {
      Vector3 dir = new Vector3(Random.Range(minSpeeds.x, maxSpeeds.x),
          Random.Range(minSpeeds.y, maxSpeeds.y),
          Random.Range(minSpeeds.z, maxSpeeds.z));
      float magnitude = dir.magnitude;
      // Keeps speed between minMagnitude and maxMagnitude without changing direction, e.g. (3,4,0)
      // has magnitude 5 and with maxMagnitude 2 becomes (1.2,1.6,0).
      if (magnitude < minMagnitude)
        dir *= minMagnitude / magnitude;
      else if (magnitude > maxMagnitude)
        dir *= maxMagnitude / magnitude;

      particle p = new particle();
      // instantiate an actual gameobject
      p.gameObject = GameObject.Instantiate(prefab_particle);
      // set the parent so we can move this object
      p.gameObject.transform.SetParent(transform, false);
      // deactivate it; we will activate it when we call activate
      p.gameObject.SetActive(false);
      p.direction = dir;
      p.startDirection = dir;
      p.lifetime = Random.Range(minLifetime, maxLifetime);
      particles[i] = p;
    }
    // Particles stay hidden and Update does nothing until ActivateAt is called.
    active = false;
  }

  public void ActivateAt(Vector3 pos)
  {
    // activate our particles at the given position
    for (int i = 0; i < numParticles; i++)
    {
      particle p = particles[i];
      p.gameObject.transform.position = pos;
      p.gameObject.SetActive(true);
      // a replay bursts outward again instead of keeping the gravity gathered by the last run
      p.direction = p.startDirection;
      particles[i] = p;
    }
    active = true;
    age = 0;
  }

  public void Deactivate()
  {
    for (int i = 0; i < numParticles; i++)
    {
      particle p = particles[i];
      p.gameObject.SetActive(false);
    }
    active = false;
  }

  void Update()
  {
    // don't update if we're inactive
    if (!active)
      return;

    float deltaTime = GameManager.GetInstance().GetUIDeltaTime();

    // Velocity's y grows by gravity each second, so gravity must be negative for particles to
    // fall.
    float gravityDeltaTime = gravity * deltaTime;

    age += deltaTime;

    // each particle should be moved by its direction
    for (int i = 0; i < numParticles; i++)
    {
      particle p = particles[i];
      Vector3 pos = p.gameObject.transform.localPosition;
      Vector3 dir = p.direction;
      // Position advances with this frame's velocity before gravity changes it.
      pos += dir * deltaTime;
      // after moving, apply gravity
      dir.y += gravityDeltaTime;
      p.direction = dir;
      // particle is a struct, so p is a copy; without writing it back the gravity change is lost.
      particles[i] = p;  
      // shrink during the last shrinkTime seconds of the lifetime
      float scale = CLutil.MapRange_clamp(age, p.lifetime - shrinkTime, p.lifetime, 0.1f, 0);
      p.gameObject.transform.localPosition = pos;
      p.gameObject.transform.localScale = new Vector3(scale, scale, scale);
    }
    // the explosion is over after 5 seconds
    if (age > 5)
    {
      Deactivate();
    }
  }
}
