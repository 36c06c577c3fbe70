// Stand-in for Unity's physics: the world. It knows every collider and rigidbody, runs the queries over them, holds
// the layer collision matrix, and is the physics step the player loop runs after each FixedUpdate: move kinematic
// bodies, integrate dynamic ones, keep them out of static colliders (and apart from each other), then send
// OnTriggerEnter/Stay/Exit and OnCollisionEnter/Stay/Exit for the pairs that began, went on or ended.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Builds a per-step Entry for each live collider and splits the solid ones into statics and
    /// per-body parts. It then integrates each dynamic body, trims its move by a sweep against the
    /// statics, and runs up to four push-apart passes before refreshing every Entry for the message
    /// pass. Pairs are keyed by the two instance IDs, smaller first, so either order of the
    /// colliders finds the same key. The overlapping and touching dictionaries hold the last step's
    /// pairs: each step's new dictionary replaces them, and Enter, Stay or Exit follows from
    /// comparing the two. Casts and overlap queries read the same collider list without stepping,
    /// and Reset, hooked to the engine, empties all shared state.
    /// </summary>
    internal static class PhysicsWorld
    {
        static List<Collider> colliders = new List<Collider>();
        static List<Rigidbody> bodies = new List<Rigidbody>();
        static uint[] layerIgnore = new uint[32];
        static HashSet<long> ignoredPairs = new HashSet<long>();
        static Dictionary<long, Pair> touching = new Dictionary<long, Pair>();
        static Dictionary<long, Pair> overlapping = new Dictionary<long, Pair>();

        // Unity sends no OnTriggerExit/OnCollisionExit when a collider is disabled, destroyed or deactivated while it
        // touches another; the pair is dropped and, if both are back and still touching, begins again with Enter.
        // Set this to send the Exit messages anyway.
        internal static bool exitWhenRemoved = false;

        const int ResolveIterations = 4;

        class Pair
        {
            public Collider a, b;
            public Vector3 normal;
            public Vector3 point;
            public float separation;
            public Vector3 velocityA, velocityB;
        }

        // A collider as the step sees it.
        class Entry
        {
            public Collider collider;
            public Shape shape;
            public Vector3 min, max;
            public Rigidbody body;
            public bool bodyLike;
            public bool dynamic;

            public void Refresh()
            {
                shape = collider.CachedShape(out min, out max);
            }
        }

        static PhysicsWorld()
        {
            Engine.PhysicsStep += Step;
            Engine.ResetHooks += Reset;
        }

        // Makes sure the step is hooked into the player loop (the first collider, body or query does it).
        internal static void Touch() { }

        internal static void Register(Collider c)
        {
            colliders.Add(c);
        }

        internal static void Register(Rigidbody b)
        {
            bodies.Add(b);
            bodiesVersion++;
        }

        static void Reset()
        {
            colliders.Clear();
            bodies.Clear();
            layerIgnore = new uint[32];
            ignoredPairs.Clear();
            touching.Clear();
            overlapping.Clear();
            Physics.ResetSettings();
        }

        internal static bool Alive(Collider c)
        {
            return c != null && c.gameObject != null && c.enabled && c.gameObject.activeInHierarchy;
        }

        static List<Collider> LiveColliders()
        {
            colliders.RemoveAll(c => c.destroyed || c.gameObject == null);
            List<Collider> live = new List<Collider>(colliders.Count);
            foreach (Collider c in colliders)
                if (c.enabled && c.gameObject.activeInHierarchy) live.Add(c);
            return live;
        }

        // For queries, which add no colliders: the registered ones, pruned now and then; callers check each.
        static List<Collider> QueryColliders()
        {
            if (colliders.Count > 64 && (++queriesSincePrune & 1023) == 0) colliders.RemoveAll(c => c.destroyed || c.gameObject == null);
            return colliders;
        }

        static int queriesSincePrune;

        // Counts Rigidbodies made, so colliders know to look for their body again.
        internal static int bodiesVersion;

        internal static Rigidbody BodyOf(Collider c)
        {
            return c.CachedBody();
        }

        // ---- collision matrix ----

        internal static void SetLayerIgnore(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
            {
                Debug.LogError("layer numbers must be between 0 and 31");
                return;
            }
            if (ignore)
            {
                layerIgnore[layer1] |= 1u << layer2;
                layerIgnore[layer2] |= 1u << layer1;
            }
            else
            {
                layerIgnore[layer1] &= ~(1u << layer2);
                layerIgnore[layer2] &= ~(1u << layer1);
            }
        }

        internal static bool LayersIgnored(int layer1, int layer2)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return false;
            return (layerIgnore[layer1] & (1u << layer2)) != 0;
        }

        static long Key(Object a, Object b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            if (x > y)
            {
                int tmp = x;
                x = y;
                y = tmp;
            }
            return ((long)x << 32) | (uint)y;
        }

        internal static void SetPairIgnore(Collider a, Collider b, bool ignore)
        {
            if (a == null || b == null) return;
            if (ignore) ignoredPairs.Add(Key(a, b));
            else ignoredPairs.Remove(Key(a, b));
        }

        internal static bool PairIgnored(Collider a, Collider b)
        {
            return a != null && b != null && ignoredPairs.Contains(Key(a, b));
        }

        internal static bool CanCollide(Collider a, Collider b)
        {
            if (LayersIgnored(a.gameObject.layer, b.gameObject.layer)) return false;
            return ignoredPairs.Count == 0 || !ignoredPairs.Contains(Key(a, b));
        }

        // ---- queries ----

        // Usable by a query: alive, enabled and active, on a layer in the mask, and a trigger only if triggers count.
        static bool Accept(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if (c.destroyed || !c.enabled || c.gameObject == null) return false;
            int layer = c.gameObject.layer;
            if (layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0) return false;
            if (c.isTrigger)
            {
                if (q == QueryTriggerInteraction.Ignore) return false;
                if (q == QueryTriggerInteraction.UseGlobal && !Physics.queriesHitTriggers) return false;
            }
            return c.gameObject.activeInHierarchy;
        }

        // Can the round mover, moving along d up to maxDist, come near the target's bounds (min, max)?
        static bool Reachable(ref Shape mover, Vector3 d, float maxDist, ref Shape target, Vector3 min, Vector3 max)
        {
            if (target.kind == ShapeKind.None) return false;
            Vector3 centre = (mover.a + mover.b) * 0.5f;
            Vector3 ext = new Vector3(Mathf.Abs(mover.b.x - mover.a.x), Mathf.Abs(mover.b.y - mover.a.y), Mathf.Abs(mover.b.z - mover.a.z)) * 0.5f;
            ext += Vector3.one * (mover.r + 1e-4f);
            float t0, t1;
            if (!PhysicsGeometry.RayAabb(centre, d, min - ext, max + ext, out t0, out t1)) return false;
            return t1 >= 0f && t0 <= maxDist;
        }

        internal static bool CastClosest(Shape mover, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, out RaycastHit hit)
        {
            return SweepClosest(mover, direction, maxDistance, delegate (Collider c) { return Accept(c, layerMask, q); }, out hit);
        }

        // The nearest collider passing filter that the round mover meets along direction; colliders it starts
        // inside are not found (Unity's single casts do not report them).
        internal static bool SweepClosest(Shape mover, Vector3 direction, float maxDistance, Predicate<Collider> filter, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float len = direction.magnitude;
            if (len < 1e-9f || float.IsNaN(maxDistance) || maxDistance < 0f) return false;
            Vector3 d = direction / len;
            bool found = false;
            float best = maxDistance;
            foreach (Collider c in QueryColliders())
            {
                if (c.destroyed || !c.enabled || c.gameObject == null || !c.gameObject.activeInHierarchy || !filter(c)) continue;
                Vector3 min, max;
                Shape target = c.CachedShape(out min, out max);
                if (!Reachable(ref mover, d, best, ref target, min, max)) continue;
                RaycastHit h;
                bool overlapped;
                if (!PhysicsGeometry.Sweep(ref mover, d, best, ref target, out h, out overlapped) || overlapped) continue;
                if (h.m_Distance <= best)
                {
                    best = h.m_Distance;
                    h.m_Collider = c;
                    hit = h;
                    found = true;
                }
            }
            return found;
        }

        // Every collider met. A sweep that starts inside one reports it at distance 0 with a zero point and the
        // normal against the direction, as Unity's *CastAll do; a ray starting inside one does not report it.
        internal static List<RaycastHit> CastAll(Shape mover, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            List<RaycastHit> result = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-9f || float.IsNaN(maxDistance) || maxDistance < 0f) return result;
            Vector3 d = direction / len;
            foreach (Collider c in QueryColliders())
            {
                if (!Accept(c, layerMask, q)) continue;
                Vector3 min, max;
                Shape target = c.CachedShape(out min, out max);
                if (!Reachable(ref mover, d, maxDistance, ref target, min, max)) continue;
                RaycastHit h;
                bool overlapped;
                if (!PhysicsGeometry.Sweep(ref mover, d, maxDistance, ref target, out h, out overlapped)) continue;
                if (overlapped)
                {
                    if (mover.IsPoint) continue;
                    h = new RaycastHit();
                    h.m_Normal = -d;
                    h.m_Triangle = -1;
                }
                h.m_Collider = c;
                result.Add(h);
            }
            result.Sort(delegate (RaycastHit x, RaycastHit y) { return x.m_Distance.CompareTo(y.m_Distance); });
            return result;
        }

        internal static List<Collider> Overlap(Shape s, int layerMask, QueryTriggerInteraction q, bool firstOnly)
        {
            List<Collider> result = new List<Collider>();
            Vector3 min, max;
            s.GetAabb(out min, out max);
            foreach (Collider c in QueryColliders())
            {
                if (!Accept(c, layerMask, q)) continue;
                Vector3 tmin, tmax;
                Shape target = c.CachedShape(out tmin, out tmax);
                if (target.kind == ShapeKind.None) continue;
                if (!PhysicsGeometry.AabbOverlap(min, max, tmin, tmax, 1e-4f)) continue;
                Vector3 n, p;
                float depth;
                if (PhysicsGeometry.Contact(ref s, ref target, out n, out depth, out p) && depth >= 0f)
                {
                    result.Add(c);
                    if (firstOnly) break;
                }
            }
            return result;
        }

        // Moves self's transform out of every collider passing filter that it overlaps; gives the total push and
        // collects the normals met (CharacterController's overlap recovery).
        internal static Vector3 Depenetrate(Collider self, Predicate<Collider> filter, List<Vector3> normals)
        {
            Vector3 total = Vector3.zero;
            List<Collider> live = LiveColliders();
            for (int iter = 0; iter < 3; iter++)
            {
                bool moved = false;
                foreach (Collider c in live)
                {
                    if (!filter(c)) continue;
                    Vector3 min, max, tmin, tmax;
                    Shape s = self.CachedShape(out min, out max);
                    Shape target = c.CachedShape(out tmin, out tmax);
                    if (target.kind == ShapeKind.None) continue;
                    if (!PhysicsGeometry.AabbOverlap(min, max, tmin, tmax, 0f)) continue;
                    Vector3 n, p;
                    float depth;
                    if (!PhysicsGeometry.Contact(ref s, ref target, out n, out depth, out p) || depth <= 1e-5f) continue;
                    self.transform.position += n * depth;
                    total += n * depth;
                    if (normals != null) normals.Add(n);
                    moved = true;
                }
                if (!moved) break;
            }
            return total;
        }

        // ---- the step ----

        static void Step()
        {
            if (Physics.autoSimulation) Simulate(Time.fixedDeltaTime);
        }

        internal static void Simulate(float dt)
        {
            if (dt <= 0f) return;
            bodies.RemoveAll(b => b.destroyed || b.gameObject == null);
            List<Rigidbody> active = new List<Rigidbody>();
            foreach (Rigidbody rb in bodies)
                if (rb.gameObject.activeInHierarchy) active.Add(rb);

            foreach (Rigidbody rb in active)
            {
                rb.ApplyMoves();
                if (rb.isKinematic) rb.ClearForces();
            }

            List<Entry> entries = new List<Entry>();
            foreach (Collider c in LiveColliders())
            {
                Entry e = new Entry();
                e.collider = c;
                e.body = BodyOf(c);
                if (e.body != null && !e.body.detectCollisions) continue;
                e.bodyLike = e.body != null || c is CharacterController;
                e.dynamic = e.body != null && !e.body.isKinematic;
                e.Refresh();
                if (e.shape.kind == ShapeKind.None) continue;
                entries.Add(e);
            }

            List<Entry> statics = new List<Entry>();
            Dictionary<Rigidbody, List<Entry>> parts = new Dictionary<Rigidbody, List<Entry>>();
            foreach (Entry e in entries)
            {
                if (e.collider.isTrigger) continue;
                if (!e.dynamic)
                {
                    statics.Add(e);
                    continue;
                }
                List<Entry> own;
                if (!parts.TryGetValue(e.body, out own))
                {
                    own = new List<Entry>();
                    parts[e.body] = own;
                }
                own.Add(e);
            }

            List<Rigidbody> dynamicBodies = new List<Rigidbody>();
            foreach (Rigidbody rb in active)
            {
                if (rb.isKinematic) continue;
                Vector3 move = rb.Integrate(dt);
                List<Entry> own;
                if (parts.TryGetValue(rb, out own))
                {
                    dynamicBodies.Add(rb);
                    // No collisionDetectionMode is read before this sweep, so every dynamic body
                    // with a round collider is stopped at static surfaces even when moving fast.
                    // In Unity, the default Discrete mode lets such a body pass through a thin
                    // collider within one step.
                    move = Sweep(rb, own, statics, move);
                }
                if (move.sqrMagnitude > 0f) rb.transform.position += move;
            }

            Resolve(dynamicBodies, parts, statics);

            foreach (Entry e in entries) e.Refresh();
            UpdateTriggers(entries);
            UpdateContacts(entries);
        }

        // Keeps a fast body from passing through a static collider within one step: its round colliders are swept
        // along the move, and the part of the move that would go into the first surface met is taken away.
        static Vector3 Sweep(Rigidbody rb, List<Entry> own, List<Entry> statics, Vector3 move)
        {
            float dist = move.magnitude;
            if (dist < 1e-6f) return move;
            Vector3 d = move / dist;
            float allowed = dist;
            Vector3 normal = Vector3.zero;
            bool hit = false;
            foreach (Entry e in own)
            {
                Shape s = e.collider.CachedShape();
                if (s.kind != ShapeKind.Round || dist < s.r * 0.5f) continue;
                foreach (Entry o in statics)
                {
                    if (!CanCollide(e.collider, o.collider)) continue;
                    if (!Reachable(ref s, d, allowed, ref o.shape, o.min, o.max)) continue;
                    RaycastHit h;
                    bool overlapped;
                    if (PhysicsGeometry.Sweep(ref s, d, allowed, ref o.shape, out h, out overlapped) && !overlapped && h.m_Distance < allowed)
                    {
                        allowed = h.m_Distance;
                        normal = h.m_Normal;
                        hit = true;
                    }
                }
            }
            if (!hit) return move;
            float dn = Vector3.Dot(d, normal);
            if (dn >= 0f) return move;
            // the part of the move past the surface, along its normal, is taken away: the body slides along it
            float into = Vector3.Dot(rb.velocityValue, normal);
            if (into < 0f) rb.velocityValue = rb.FreezeLinear(rb.velocityValue - AlongAllowed(rb, normal, into));
            return move + AlongAllowed(rb, normal, (dist - allowed) * -dn);
        }

        // A change along the axes the body may move on whose component along n is amount (with no frozen axes,
        // n * amount; with X and Z frozen on a slope, straight up by enough to leave it).
        static Vector3 AlongAllowed(Rigidbody rb, Vector3 n, float amount)
        {
            Vector3 u = rb.FreezeLinear(n);
            float un = Vector3.Dot(u, n);
            if (un < 0.05f) return Vector3.zero;
            return u * (amount / un);
        }

        static void Push(Rigidbody rb, Vector3 n, float depth)
        {
            Vector3 delta = AlongAllowed(rb, n, depth);
            if (delta.sqrMagnitude > 0f) rb.transform.position += delta;
        }

        static int CombinePriority(PhysicMaterialCombine m)
        {
            switch (m)
            {
                case PhysicMaterialCombine.Minimum: return 1;
                case PhysicMaterialCombine.Multiply: return 2;
                case PhysicMaterialCombine.Maximum: return 3;
            }
            return 0;
        }

        static float Combine(float x, float y, PhysicMaterialCombine m)
        {
            switch (m)
            {
                case PhysicMaterialCombine.Minimum: return Mathf.Min(x, y);
                case PhysicMaterialCombine.Multiply: return x * y;
                case PhysicMaterialCombine.Maximum: return Mathf.Max(x, y);
            }
            return (x + y) * 0.5f;
        }

        // Friction and bounce of a contact: none without materials; one material alone gives its own values.
        static void Surface(Collider a, Collider b, out float friction, out float bounce)
        {
            PhysicMaterial ma = a.sharedMaterial, mb = b.sharedMaterial;
            friction = bounce = 0f;
            // With neither material set, the contact gets zero friction and zero bounce here, and
            // with one set, that material's values are used as they are. Unity instead fills the
            // missing side with its default material (dynamic friction 0.6, bounciness 0) and
            // combines the two. Only dynamicFriction is read here, while Unity also uses
            // staticFriction for surfaces at rest.
            if (ma == null && mb == null) return;
            if (ma == null || mb == null)
            {
                PhysicMaterial m = ma != null ? ma : mb;
                friction = m.dynamicFriction;
                bounce = m.bounciness;
                return;
            }
            PhysicMaterialCombine fm = CombinePriority(ma.frictionCombine) >= CombinePriority(mb.frictionCombine) ? ma.frictionCombine : mb.frictionCombine;
            PhysicMaterialCombine bm = CombinePriority(ma.bounceCombine) >= CombinePriority(mb.bounceCombine) ? ma.bounceCombine : mb.bounceCombine;
            friction = Combine(ma.dynamicFriction, mb.dynamicFriction, fm);
            bounce = Combine(ma.bounciness, mb.bounciness, bm);
        }

        // Takes the velocity into the surface away (bouncing if the materials say so) and applies friction.
        static void StopInto(Rigidbody rb, Vector3 n, Collider a, Collider b)
        {
            Vector3 v = rb.velocityValue;
            float vn = Vector3.Dot(v, n);
            if (vn >= 0f) return;
            float friction, bounce;
            Surface(a, b, out friction, out bounce);
            float e = -vn > Physics.bounceThreshold ? bounce : 0f;
            v -= AlongAllowed(rb, n, vn * (1f + e));
            if (friction > 0f)
            {
                Vector3 vt = v - n * Vector3.Dot(v, n);
                float speed = vt.magnitude;
                float cut = friction * -vn;
                v -= speed <= cut ? vt : vt * (cut / speed);
            }
            rb.velocityValue = rb.FreezeLinear(v);
        }

        static void Resolve(List<Rigidbody> dynamicBodies, Dictionary<Rigidbody, List<Entry>> parts, List<Entry> statics)
        {
            for (int iter = 0; iter < ResolveIterations; iter++)
            {
                bool moved = false;
                for (int i = 0; i < dynamicBodies.Count; i++)
                {
                    Rigidbody rb = dynamicBodies[i];
                    foreach (Entry e in parts[rb])
                    {
                        e.Refresh();
                        foreach (Entry o in statics)
                        {
                            if (!PhysicsGeometry.AabbOverlap(e.min, e.max, o.min, o.max, 0f)) continue;
                            if (!CanCollide(e.collider, o.collider)) continue;
                            Vector3 n, p;
                            float depth;
                            if (!PhysicsGeometry.Contact(ref e.shape, ref o.shape, out n, out depth, out p) || depth <= 1e-5f) continue;
                            Push(rb, n, depth);
                            StopInto(rb, n, e.collider, o.collider);
                            e.Refresh();
                            moved = true;
                        }
                        for (int j = i + 1; j < dynamicBodies.Count; j++)
                        {
                            Rigidbody other = dynamicBodies[j];
                            foreach (Entry f in parts[other])
                            {
                                f.Refresh();
                                if (!PhysicsGeometry.AabbOverlap(e.min, e.max, f.min, f.max, 0f)) continue;
                                if (!CanCollide(e.collider, f.collider)) continue;
                                Vector3 n, p;
                                float depth;
                                if (!PhysicsGeometry.Contact(ref e.shape, ref f.shape, out n, out depth, out p) || depth <= 1e-5f) continue;
                                float ia = 1f / rb.mass, ib = 1f / other.mass, sum = ia + ib;
                                Push(rb, n, depth * ia / sum);
                                Push(other, -n, depth * ib / sum);
                                float closing = Vector3.Dot(rb.velocityValue - other.velocityValue, n);
                                if (closing < 0f)
                                {
                                    // Two dynamic bodies meeting each other only lose their
                                    // closing speed along the normal, with no bounce and no
                                    // friction from their materials. Unity applies the combined
                                    // bounciness and friction to these contacts as well.
                                    float impulse = -closing / sum;
                                    rb.velocityValue = rb.FreezeLinear(rb.velocityValue + n * (impulse * ia));
                                    other.velocityValue = other.FreezeLinear(other.velocityValue - n * (impulse * ib));
                                }
                                e.Refresh();
                                moved = true;
                            }
                        }
                    }
                }
                if (!moved) break;
            }
        }

        // ---- messages ----

        static void Send(Collider c, string message, object argument)
        {
            GameObject go = c.gameObject;
            if (go != null && go.activeInHierarchy) go.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            if (c.destroyed || c.gameObject == null) return;
            Rigidbody rb = BodyOf(c);
            if (rb != null && rb.gameObject != go && rb.gameObject.activeInHierarchy)
                rb.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
        }

        static void UpdateTriggers(List<Entry> entries)
        {
            List<Entry> bodyLike = new List<Entry>();
            foreach (Entry e in entries) if (e.bodyLike) bodyLike.Add(e);
            Dictionary<long, Pair> now = new Dictionary<long, Pair>();
            foreach (Entry t in entries)
            {
                if (!t.collider.isTrigger) continue;
                foreach (Entry o in t.bodyLike ? entries : bodyLike)
                {
                    if (o == t) continue;
                    if (t.body != null && t.body == o.body) continue;
                    if (!PhysicsGeometry.AabbOverlap(t.min, t.max, o.min, o.max, 0f)) continue;
                    if (!CanCollide(t.collider, o.collider)) continue;
                    long key = Key(t.collider, o.collider);
                    if (now.ContainsKey(key)) continue;
                    Vector3 n, p;
                    float depth;
                    if (!PhysicsGeometry.Contact(ref t.shape, ref o.shape, out n, out depth, out p) || depth <= 0f) continue;
                    Pair pair = new Pair();
                    pair.a = t.collider;
                    pair.b = o.collider;
                    now[key] = pair;
                }
            }
            Dictionary<long, Pair> before = overlapping;
            overlapping = now;
            foreach (KeyValuePair<long, Pair> kv in now)
            {
                string message = before.ContainsKey(kv.Key) ? "OnTriggerStay" : "OnTriggerEnter";
                Send(kv.Value.a, message, kv.Value.b);
                Send(kv.Value.b, message, kv.Value.a);
            }
            foreach (KeyValuePair<long, Pair> kv in before)
            {
                if (now.ContainsKey(kv.Key)) continue;
                Pair pair = kv.Value;
                if (!exitWhenRemoved && (!Alive(pair.a) || !Alive(pair.b))) continue;
                Send(pair.a, "OnTriggerExit", pair.b);
                Send(pair.b, "OnTriggerExit", pair.a);
            }
        }

        static void UpdateContacts(List<Entry> entries)
        {
            Dictionary<long, Pair> now = new Dictionary<long, Pair>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry e = entries[i];
                if (!e.dynamic || e.collider.isTrigger) continue;
                for (int j = 0; j < entries.Count; j++)
                {
                    Entry o = entries[j];
                    if (i == j || o.collider.isTrigger) continue;
                    if (o.dynamic && j < i) continue;
                    if (o.body != null && o.body == e.body) continue;
                    float margin = Physics.defaultContactOffset;
                    if (!PhysicsGeometry.AabbOverlap(e.min, e.max, o.min, o.max, margin)) continue;
                    if (!CanCollide(e.collider, o.collider)) continue;
                    Vector3 n, p;
                    float depth;
                    if (!PhysicsGeometry.Contact(ref e.shape, ref o.shape, out n, out depth, out p) || depth <= -margin) continue;
                    Pair pair = new Pair();
                    pair.a = e.collider;
                    pair.b = o.collider;
                    pair.normal = n;
                    pair.point = p;
                    pair.separation = -depth;
                    pair.velocityA = e.body.impactVelocity;
                    pair.velocityB = o.dynamic ? o.body.impactVelocity : Vector3.zero;
                    now[Key(e.collider, o.collider)] = pair;
                }
            }
            Dictionary<long, Pair> before = touching;
            touching = now;
            foreach (KeyValuePair<long, Pair> kv in now)
            {
                string message = before.ContainsKey(kv.Key) ? "OnCollisionStay" : "OnCollisionEnter";
                Pair pair = kv.Value;
                Send(pair.a, message, MakeCollision(pair, true, true));
                Send(pair.b, message, MakeCollision(pair, false, true));
            }
            foreach (KeyValuePair<long, Pair> kv in before)
            {
                if (now.ContainsKey(kv.Key)) continue;
                Pair pair = kv.Value;
                if (!exitWhenRemoved && (!Alive(pair.a) || !Alive(pair.b))) continue;
                Send(pair.a, "OnCollisionExit", MakeCollision(pair, true, false));
                Send(pair.b, "OnCollisionExit", MakeCollision(pair, false, false));
            }
        }

        // The Collision that one side of a pair receives: it names the other side, with the contact normal pointing
        // from the other side towards this one.
        static Collision MakeCollision(Pair pair, bool forA, bool withContacts)
        {
            Collision c = new Collision();
            Collider self = forA ? pair.a : pair.b, other = forA ? pair.b : pair.a;
            c.m_Collider = other;
            c.m_RelativeVelocity = forA ? pair.velocityB - pair.velocityA : pair.velocityA - pair.velocityB;
            if (withContacts)
            {
                ContactPoint cp = new ContactPoint();
                cp.m_Point = pair.point;
                cp.m_Normal = forA ? pair.normal : -pair.normal;
                cp.m_This = self;
                cp.m_Other = other;
                cp.m_Separation = pair.separation;
                // Each Collision here carries exactly one ContactPoint. Unity can report several
                // points for one pair; a box resting flat on a floor, for example, gives four.
                c.m_Contacts = new ContactPoint[] { cp };
            }
            return c;
        }
    }
}
