/*
 * Answers collision queries and debug drawing for a static mesh. It forwards each query to the
 * collision shapes of the mesh held by the linked StaticMeshComponent, placing each shape with the
 * mesh's object matrix followed by the component's world matrix. Until SetStaticMeshComponent
 * links a component that has a mesh, every query reports no hit and drawing does nothing. Only
 * line traces and cylinder traces reach the shapes; box, sphere and component traces report no hit
 * with time 1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Collision;
using VallaDor.Core;
using VallaDor.Math;

namespace VallaDor.Objects.Components
{
	public class StaticMeshCollisionComponent : CollisionComponent
	{		
		private StaticMeshComponent m_StaticMeshComponent = null;

		public StaticMeshCollisionComponent()
		{
		}

		public override void Draw(Color color)
		{
			// Do not draw if no static mesh.
			if(m_StaticMeshComponent == null || m_StaticMeshComponent.Mesh == null)
			{
				return;
			}

			// Draw placed components.
			Matrix CurrMatrix = m_StaticMeshComponent.Mesh.ObjectMatrix * m_StaticMeshComponent.WorldMatrix;
			foreach( var c in m_StaticMeshComponent.Mesh.CollisionShapes )
			{
				c.Draw(CurrMatrix, color);
			}
		}

		public override bool TestTrace( Vector3 traceStart, float traceRadius, Vector3 traceTarget )
		{
			// Like Draw, this checks both the component and its Mesh, so a component with a
			// null Mesh reports no hit.
			if(m_StaticMeshComponent != null && m_StaticMeshComponent.Mesh != null)
			{				
				Matrix CurrMatrix = m_StaticMeshComponent.Mesh.ObjectMatrix * m_StaticMeshComponent.WorldMatrix;
				foreach(var c in m_StaticMeshComponent.Mesh.CollisionShapes)
				{
					// Returns on the first shape hit, without telling the caller which shape it
					// was.
					if(c.TestTrace(CurrMatrix, traceStart, traceRadius, traceTarget))
					{
						return true;
					}
				}
			}
			return false;
		}

		public override bool TraceCylinder( Vector3 origin, float height, float radius, Vector3 displacement, out float time, out Vector3 hitNormal)
		{
			// Time 1 means the whole displacement is free; it stays so when nothing is hit.
			time = 1.0f;
			hitNormal = Vector3.Zero;

			bool bReturnVal = false;

			if(m_StaticMeshComponent != null && m_StaticMeshComponent.Mesh != null)
			{				
				Matrix CurrMatrix = m_StaticMeshComponent.Mesh.ObjectMatrix * m_StaticMeshComponent.WorldMatrix;
				foreach(var c in m_StaticMeshComponent.Mesh.CollisionShapes)
				{
					float TempTime = 0;
					Vector3 TempNormal = Vector3.Zero;
					if(c.Trace( CurrMatrix, origin, height, radius, displacement, out TempTime, out TempNormal))
					{
						// Keeps the earliest hit: shapes hitting at 0.6 and then 0.3 leave time
						// 0.3 with the second shape's normal.
						if(!bReturnVal || TempTime < time)
						{
							bReturnVal = true;
							time = TempTime;
							hitNormal = TempNormal;
						}						
					}
				}
			}
			return bReturnVal;
		}

		public override bool TraceBox(OBox box, Vector3 displacement, out float time) 
		{
			time = 1.0f;
			return false;
		}

		public override bool TraceSphere(BoundingSphere sphere, Vector3 displacement, out float time)
		{
			time = 1.0f;
			Log.LogWarning("StaticMeshCollisionComponent - Unimplemented method TraceSphere!");
			return false;
		}

		public override bool TraceComponent( CollisionComponent traceComponent, Vector3 displacement, out float time )
		{
			time = 1.0f;
			return false;
		}

		public void SetStaticMeshComponent(StaticMeshComponent component)
		{
			m_StaticMeshComponent = component;
		}

		public override BoundingSphere ComputeLocalBoundingSphere() 
		{ 
			// Merges the untransformed spheres of all shapes, so the result is in mesh space; with
			// no shapes or no mesh it stays a default sphere of radius zero at the origin.
			bool bFound = false;
			BoundingSphere returnVal = new BoundingSphere(); 

			if(m_StaticMeshComponent != null && m_StaticMeshComponent.Mesh != null)
			{
				foreach( var c in m_StaticMeshComponent.Mesh.CollisionShapes )
				{
					if(!bFound)
					{
						bFound = true;
						returnVal = c.BoundingSphere;
					}
					else
					{
						returnVal = BoundingSphere.CreateMerged( returnVal, c.BoundingSphere );
					}
				}
			}
			return returnVal; 
		}
	}
}
