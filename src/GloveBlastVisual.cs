/*
 * Builds the blast projectile at runtime from a primitive sphere. It adds a glowing material, a
 * point light and a fading trail, then attaches GloveBlastProjectile and disables gravity on its
 * rigidbody.
 */
using UnityEngine;

namespace Sytatia
{
    public static class GloveBlastVisual
    {
        public static readonly Color PlasmaColor = new Color(0.25f, 0.85f, 1f, 1f);

        public static GloveBlastProjectile Create(Vector3 position, Material sharedMaterial = null)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "GloveBlast";
            go.transform.position = position;
            // A primitive sphere's collider has radius 0.5, so at this scale the projectile's
            // world collision radius is 0.25.
            go.transform.localScale = Vector3.one * 0.5f;

            SphereCollider col = go.GetComponent<SphereCollider>();
            if (col != null) col.isTrigger = true;

            // A shared material is reused when given; otherwise a new material is made for each
            // call.
            Material mat = sharedMaterial != null ? sharedMaterial : CreatePlasmaMaterial();
            Renderer rend = go.GetComponent<Renderer>();
            if (rend != null)
            {
                rend.sharedMaterial = mat;
                rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                rend.receiveShadows = false;
            }

            Light light = go.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = PlasmaColor;
            light.intensity = 4f;
            light.range = 6f;

            TrailRenderer trail = go.AddComponent<TrailRenderer>();
            trail.time = 0.18f;
            trail.startWidth = 0.45f;
            trail.endWidth = 0f;
            trail.minVertexDistance = 0.05f;
            trail.sharedMaterial = mat;
            trail.startColor = PlasmaColor;
            // The trail keeps the plasma colour and fades from full to zero alpha along its
            // length.
            trail.endColor = new Color(PlasmaColor.r, PlasmaColor.g, PlasmaColor.b, 0f);

            // RequireComponent makes Unity add a Rigidbody alongside the projectile, which is why
            // the rigidbody is looked up only afterwards.
            GloveBlastProjectile projectile = go.AddComponent<GloveBlastProjectile>();

            Rigidbody rb = go.GetComponent<Rigidbody>();
            if (rb != null) rb.useGravity = false;

            return projectile;
        }

        public static Material CreatePlasmaMaterial()
        {
            // Tries the URP Lit shader first and falls back to Standard. Both colour property
            // names are set when present, and the emission runs at four times the plasma colour
            // for the glow.
            Shader shader = Shader.Find("Universal Render Pipeline/Lit");
            if (shader == null) shader = Shader.Find("Standard");
            Material mat = new Material(shader);
            mat.name = "GloveBlast Plasma";

            if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", PlasmaColor);
            if (mat.HasProperty("_Color")) mat.SetColor("_Color", PlasmaColor);

            mat.EnableKeyword("_EMISSION");
            if (mat.HasProperty("_EmissionColor")) mat.SetColor("_EmissionColor", PlasmaColor * 4f);
            mat.globalIlluminationFlags = UnityEngine.MaterialGlobalIlluminationFlags.RealtimeEmissive;

            return mat;
        }
    }
}
