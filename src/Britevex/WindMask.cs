/*
 * A UI Mask that gives the masked graphic a material using a named transition shader and drives
 * its _Progress value. OnEnable assigns a per-instance base material. The Mask pipeline then calls
 * GetModifiedMaterial, which writes the wind parameters into each new material it returns and
 * caches it, so Progress changes can be pushed straight to it. AttachTo and DetachFrom add or
 * remove the component.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Britevex
{
    public class WindMask : Mask
    {
        /// <summary>
        /// Looked up once by name and cached for all instances.
        /// </summary>
        private static Shader _windMaskShader;

        private static Shader windMaskShader
        {
            get
            {
                if (_windMaskShader == null)
                {
                    _windMaskShader = Shader.Find("Pelvarel/Transition/WindMask");
                }

                return _windMaskShader;
            }
        }

        public float WindSize = 0.3f;
        public float VerticalSegments = 100f;

        private float _progress = 0f;
        public float Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                if (_progress == value)
                {
                    return;
                }

                _progress = value;

                // Before the first GetModifiedMaterial, or while disabled, only the field changes;
                // the value is applied when the next material is built.
                if (IsActive() && modifiedMaterial != null)
                {
                    modifiedMaterial.SetFloat("_Progress", _progress);
                }
            }
        }

        Material baseMaterial;
        Material modifiedMaterial;

        protected override void OnEnable()
        {
            base.OnEnable();

            if (baseMaterial == null)
            {
                baseMaterial = new Material(windMaskShader);
                // Hidden and not saved, so OnDestroy has to destroy it explicitly.
                baseMaterial.hideFlags = HideFlags.HideAndDontSave;
            }

            if (graphic != null)
            {
                graphic.material = baseMaterial;
            }
        }

        protected override void OnDisable()
        {
            // Dropping the cache makes the next GetModifiedMaterial rewrite every parameter after
            // re-enabling.
            modifiedMaterial = null;
            if (graphic != null)
            {
                graphic.material = null;
            }

            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            if (baseMaterial != null)
            {
                // Destroy cannot be used outside play mode, so the editor path destroys
                // immediately.
                if (Application.isPlaying)
                {
                    Destroy(baseMaterial);
                }
                else
                {
                    DestroyImmediate(baseMaterial);
                }
            }

            base.OnDestroy();
        }

        public override Material GetModifiedMaterial(Material baseMaterial)
        {
            var modifiedMaterial = base.GetModifiedMaterial(baseMaterial);
            // WindSize and VerticalSegments are written only here, when the returned material
            // changes, so later edits to them apply on the next rebuild.
            if (modifiedMaterial != this.modifiedMaterial)
            {
                modifiedMaterial.SetFloat("_WindVerticalSegments", VerticalSegments);
                modifiedMaterial.SetFloat("_Size", WindSize);
                modifiedMaterial.SetFloat("_Progress", Progress);

                this.modifiedMaterial = modifiedMaterial;
            }

            return modifiedMaterial;
        }

        public static WindMask AttachTo(GameObject go, float? progress)
        {
            var instance = go.GetComponent<WindMask>();
            if (instance == null)
            {
                instance = go.AddComponent<WindMask>();
            }
            if (progress.HasValue)
            {
                instance.Progress = progress.Value;
            }

            return instance;
        }

        public static void DetachFrom(GameObject go)
        {
            var instance = go.GetComponent<WindMask>();
            if (instance != null)
            {
                Destroy(instance);
            }
        }
    }
}
