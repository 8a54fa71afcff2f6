/*
 * Wraps an XNA Effect loaded as a named resource. Init runs the base resource setup and then Load,
 * which fetches the effect through the engine's asset loader and calls the GetParameters hook so
 * subclasses can cache their parameter handles. Render asks the subclass to push material values
 * through SetParameters, picks a technique by name and runs the caller's draw delegate once inside
 * each pass. Dispose releases the effect before the base cleanup.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Materials;
using VallaDor.Core;

namespace VallaDor.Shaders
{
    public class Shader : Resource
    {
        /// <summary>
        /// True only after Load has obtained an effect; Render checks the same condition before
        /// drawing.
        /// </summary>
        public bool Valid { get { return (m_Effect != null); } }
        public Effect Effect { get { return m_Effect; } }
        protected Effect m_Effect = null;

        protected Matrix m_LastUsedWorldViewProjMatrix;

        public int NumberOfTechniques { get { return m_Effect.Techniques.Count; } }

        public override bool Init(ResourceName resname)
        {
            // If the base setup fails, Load is skipped and the shader stays invalid.
            m_bInit = base.Init(resname);
            if (m_bInit)
            {
                m_bInit = Load();
            }

            return m_bInit;
        }

        public override void Dispose()
        {
            if (m_Effect != null)
            {
                m_Effect.Dispose();
                m_Effect = null;
            }
            base.Dispose();
        }

        /*! \brief Loads the referenced effect and fetches its parameters
         * \return true, if the effect could be loaded
         */
        public bool Load()
        {
            // When the loader gives back null, GetParameters is not called, so subclass parameter
            // handles keep their null defaults.
            m_Effect = Engine.Instance.LoadAsset<Effect>(m_ResourceName.LoadPath);
            if (m_Effect != null)
            {
                // effect shall be loaded
                GetParameters();
            }

            return (m_Effect != null);
        }

        /// <summary>
        /// Runs only after an effect exists. Subclasses call this base first and then look up their
        /// parameters by name.
        /// </summary>
        protected virtual void GetParameters()
        {
        }

        public virtual void SetParameters(BaseMaterial material)
        {
            // The one-argument form passes a zero highlight, so subclasses that only need the
            // material can override either overload.
            SetParameters(material, new Vector3(0.0f, 0.0f, 0.0f));
        }
        public virtual void SetParameters(BaseMaterial material, Vector3 highLight)
        {
        }

        /*! \brief Convenience function to commit changed parameters to the
         *  underlying GFX driver.
         */
        public void Update()
        {
            // Sends parameter values changed after a pass has begun to the device; values set
            // before Begin need no call.
            m_Effect.CommitChanges();
        }

        public EffectTechnique GetTechnique(String techniqueName)
        {
            return m_Effect.Techniques[techniqueName];
        }

        #region SetValue
        /// <summary>
        /// Unlike the other overloads, this one stores and uploads the matrix every time, without a
        /// null or change check.
        /// </summary>
        private void SetValue(EffectParameter param, ref Matrix lastUsedMatrix, Matrix newMatrix)
        {
            lastUsedMatrix = newMatrix;
            param.SetValue(newMatrix);
        }
        private void SetValue(EffectParameter param, ref Vector3 lastUsedVector, Vector3 newVector)
        {
            if (param != null)
            {
                // Skips the upload when the value is unchanged, which saves a call into the effect
                // on repeated frames.
                if (lastUsedVector != newVector)
                {
                    lastUsedVector = newVector;
                    param.SetValue(newVector);
                }
            }
        }
        private void SetValue(EffectParameter param, ref Color lastUsedColor, Color newColor)
        {
            if (param != null)
            {
                // Colours are compared by their packed value and sent as a Vector4 with components
                // from 0 to 1, so Color.White arrives as (1, 1, 1, 1).
                if (lastUsedColor.PackedValue != newColor.PackedValue)
                {
                    lastUsedColor = newColor;
                    param.SetValue(newColor.ToVector4());
                }
            }
        }
        private void SetValue(EffectParameter param, ref float lastUsedValue, float newValue)
        {
            if (param != null)
            {
                if (lastUsedValue != newValue)
                {
                    lastUsedValue = newValue;
                    param.SetValue(newValue);
                }
            }
        }
        private void SetValue(EffectParameter param, ref Microsoft.Xna.Framework.Graphics.Texture lastUsedValue, Microsoft.Xna.Framework.Graphics.Texture newValue)
        {
            if (param != null)
            {
                // Reference comparison: the same texture object set twice is uploaded once.
                if (lastUsedValue != newValue)
                {
                    lastUsedValue = newValue;
                    param.SetValue(newValue);
                }
            }
        }
        #endregion //SetValues

        public void Render(string techniqueName, Engine.RenderDelegate renderDelegate, BaseMaterial material)
        {
            // Without a loaded effect, Render draws nothing and returns quietly.
            if (m_Effect == null)
            {
                return;
            }

            // Parameters are set before Begin, so they hold for every pass of the technique.
            SetParameters(material);

            m_Effect.CurrentTechnique = m_Effect.Techniques[techniqueName];
            // With SaveStateMode.None, render states the effect changes are not restored after
            // End.
            m_Effect.Begin(SaveStateMode.None);
            // The delegate runs once per pass, so a two-pass technique draws the geometry twice.
            for (int i = 0; i < m_Effect.CurrentTechnique.Passes.Count; i++)
            {
                EffectPass pass = m_Effect.CurrentTechnique.Passes[i];
                pass.Begin();
                renderDelegate.Invoke();
                pass.End();
            }
            m_Effect.End();
        }
    }
}
