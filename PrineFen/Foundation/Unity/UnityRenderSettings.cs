/*
 * Takes a snapshot of Unity's global RenderSettings (ambient lighting, reflections, flares, fog,
 * halo and skybox) with Save, and writes it back with Restore. Restore before any Save does
 * nothing because the saved flag is still false. The flag is never cleared, so Restore can reapply
 * the same snapshot repeatedly. A new Save replaces the previous snapshot.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace PrineFen.Foundation.Unity
{
    // Represents Unity-based render settings service.
    internal class UnityRenderSettings
    {
        /// <summary>
        /// Set only by Save; guards Restore against writing default-initialized fields into
        /// RenderSettings.
        /// </summary>
        private bool _saved;
        private Color _ambientEquatorColor;
        private Color _ambientGroundColor;
        private float _ambientIntensity;
        private Color _ambientLight;
        private AmbientMode _ambientMode;
        /// <summary>
        /// A struct, so the stored value is an independent copy of the probe at Save time.
        /// </summary>
        private SphericalHarmonicsL2 _ambientProbe;
        private Color _ambientSkyColor;
        /// <summary>
        /// Only the reference is kept; changes made to the cubemap asset itself after Save are not
        /// undone by Restore.
        /// </summary>
        private Cubemap _customReflection;
        private DefaultReflectionMode _defaultReflectionMode;
        private int _defaultReflectionResolution;
        private float _flareFadeSpeed;
        private float _flareStrength;
        private bool _fog;
        private Color _fogColor;
        private float _fogDensity;
        private float _fogEndDistance;
        private FogMode _fogMode;
        private float _fogStartDistance;
        private float _haloStrength;
        private int _reflectionBounces;
        private float _reflectionIntensity;
        /// <summary>
        /// As with the cubemap, only the material reference is restored, not its property values.
        /// </summary>
        private Material _skybox;

        // Saves current render settings.
        public void Save()
        {
            _ambientEquatorColor = RenderSettings.ambientEquatorColor;
            _ambientGroundColor = RenderSettings.ambientGroundColor;
            _ambientIntensity = RenderSettings.ambientIntensity;
            _ambientLight = RenderSettings.ambientLight;
            _ambientMode = RenderSettings.ambientMode;
            _ambientProbe = RenderSettings.ambientProbe;
            _ambientSkyColor = RenderSettings.ambientSkyColor;
            _customReflection = RenderSettings.customReflection;
            _defaultReflectionMode = RenderSettings.defaultReflectionMode;
            _defaultReflectionResolution = RenderSettings.defaultReflectionResolution;
            _flareFadeSpeed = RenderSettings.flareFadeSpeed;
            _flareStrength = RenderSettings.flareStrength;
            _fog = RenderSettings.fog;
            _fogColor = RenderSettings.fogColor;
            _fogDensity = RenderSettings.fogDensity;
            _fogEndDistance = RenderSettings.fogEndDistance;
            _fogMode = RenderSettings.fogMode;
            _fogStartDistance = RenderSettings.fogStartDistance;
            _haloStrength = RenderSettings.haloStrength;
            _reflectionBounces = RenderSettings.reflectionBounces;
            _reflectionIntensity = RenderSettings.reflectionIntensity;
            _skybox = RenderSettings.skybox;

            // Raised after every field has been read.
            _saved = true;
        }

        // Restores previously saved render settings.
        public void Restore()
        {
            // Without a prior Save this returns without touching any setting.
            if (_saved)
            {
                RenderSettings.ambientEquatorColor = _ambientEquatorColor;
                RenderSettings.ambientGroundColor = _ambientGroundColor;
                RenderSettings.ambientIntensity = _ambientIntensity;
                RenderSettings.ambientLight = _ambientLight;
                RenderSettings.ambientMode = _ambientMode;
                RenderSettings.ambientProbe = _ambientProbe;
                RenderSettings.ambientSkyColor = _ambientSkyColor;
                RenderSettings.customReflection = _customReflection;
                RenderSettings.defaultReflectionMode = _defaultReflectionMode;
                RenderSettings.defaultReflectionResolution = _defaultReflectionResolution;
                RenderSettings.flareFadeSpeed = _flareFadeSpeed;
                RenderSettings.flareStrength = _flareStrength;
                RenderSettings.fog = _fog;
                RenderSettings.fogColor = _fogColor;
                RenderSettings.fogDensity = _fogDensity;
                RenderSettings.fogEndDistance = _fogEndDistance;
                RenderSettings.fogMode = _fogMode;
                RenderSettings.fogStartDistance = _fogStartDistance;
                RenderSettings.haloStrength = _haloStrength;
                RenderSettings.reflectionBounces = _reflectionBounces;
                RenderSettings.reflectionIntensity = _reflectionIntensity;
                RenderSettings.skybox = _skybox;
            }
        }
    }
}
