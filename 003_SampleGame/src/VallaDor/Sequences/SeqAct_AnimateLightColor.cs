/*
 * A latent sequence action that blends a point or directional light's color from SrcColor to
 * TargetColor over Time seconds. Activate reads the Light variable link and keeps the target only
 * if it is one of those two light actor types, logging a warning otherwise. It then resets the
 * timer and fires Out at once. UpdateOp runs each tick and writes the interpolated color, and once
 * the time has passed it fires Finished and returns true. With no valid light, it fires Out again
 * and ends on its first tick.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Components;

namespace VallaDor.Sequences
{
    public class SeqAct_AnimateLightColor : SequenceAction
    {
        /// <summary>
        /// Duration in seconds; the ratio of elapsed time to this value is clamped to 0..1.
        /// </summary>
        protected float                 m_fTime         = 1f;			
        public float Time
        {
            get { return m_fTime; }
            set { m_fTime = value; }
        }

        protected Color                 m_SrcColor      = Color.Black;
        public Color SrcColor
        {
            get { return m_SrcColor; }
            set { m_SrcColor = value; }
        }

        protected Color                 m_TargetColor   = Color.White;
        public Color TargetColor
        {
            get { return m_TargetColor; }
            set { m_TargetColor = value; }
        }

        protected float         m_fElapsedTime  = 0f;
        protected Actor         m_LightActor    = null; 

		public SeqAct_AnimateLightColor() : base()
        {
            Caption         = "Animate Light Color";
            // Latent, so the sequence keeps calling UpdateOp until it returns true.
            m_bLatentAction = true;

            m_InputLinks.Add(CreateInputLink("In"));
            m_OutputLinks.Add(CreateOutputLink("Out"));
            m_OutputLinks.Add(CreateOutputLink("Finished"));
            // Variable link 0 must hold a SeqVar_Object that points at the light actor.
            m_VariableLinks.Add(CreateVariableLink("Light", typeof(SeqVar_Object), false) );            
        }

        public override void Dispose()
        {
            m_LightActor = null;
            base.Dispose();
        }
        
        public override void Activate()
        {
            base.Activate();
            m_fElapsedTime = 0f;

            if(m_VariableLinks[0].VarObject != null)
            {
                SeqVar_Object object_var = (SeqVar_Object)m_VariableLinks[0].VarObject;

                VallaDor.Objects.Object  target = object_var.GetObject();
                if(target != null)
                {
                    if(target is DirectionalLightActor)
                    {
                        m_LightActor = (Actor)target;
                    }
                    else if(target is PointLightActor)
                    {
                        m_LightActor = (Actor)target;
                    }
                    else
                    {
                        Log.LogWarning("SeqAct_AnimateLightColor: Invalid object class.");
                    }
                }
                else
                {
                    Log.LogWarning("SeqAct_AnimateLightColor: Light is null.");
                }
            }   
            else
            {
                Log.LogWarning("SeqAct_AnimateLightColor: No light specified.");
            }

            ActivateOutput(0);
        }

        public override bool UpdateOp(float fDeltaSeconds)
        {
            if(m_LightActor == null)
            {
                ActivateOutput(0);
                return true;
            }

            // Each delta is multiplied by Engine.Instance.InvTimeDilatation before it is added to
            // the elapsed time.
            m_fElapsedTime += fDeltaSeconds * Engine.Instance.InvTimeDilatation;
            // For example, Time 2 with 0.5 s elapsed gives a ratio of 0.25, a quarter of the way
            // from SrcColor to TargetColor.
            float fRatio = MathHelper.Clamp(m_fElapsedTime / m_fTime, 0f, 1f);

            if(m_LightActor is PointLightActor)
            {
                PointLightActor PL = (PointLightActor)m_LightActor;
                PL.Light.Color = Color.Lerp(m_SrcColor, m_TargetColor, fRatio);
            }
            else if(m_LightActor is DirectionalLightActor)
            {
                DirectionalLightActor DL = (DirectionalLightActor)m_LightActor;
                DL.Light.Color = Color.Lerp(m_SrcColor, m_TargetColor, fRatio);
            }

            // The final tick has already written the color at ratio 1, so the light ends exactly
            // on TargetColor.
            if(m_fElapsedTime >= m_fTime)
            {
                ActivateOutput(1);
                return true;
            }
            
            return false;
        }		
    }	
}
