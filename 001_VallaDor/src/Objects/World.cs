/*
 * Holds the running game or editor world: its levels, every actor keyed by id, and per-type lists
 * of the actors' primitive, light and collision components, which drive rendering, lighting and
 * collision sweeps. AddLevel and AddActor bring actors in and register their components and player
 * controllers; RemoveActor and RemoveLevel undo that. Each frame Tick advances sequences, actors,
 * physics, audio, deletions, spawns, zones and the on-screen log. The renderer then calls
 * RenderToPickBuffer or RenderDeferred for geometry and debug overlays, and RenderLights for
 * deferred lighting read from the diffuse, normal and depth render targets. TraceCylinder and
 * TraceComponent sweep shapes against blocking collision and can push actors aside.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Level;
using VallaDor.Math;
using VallaDor.Core;
using VallaDor.Sequences;
using VallaDor.Objects.Controllers;
using VallaDor.Objects.Components;
using VallaDor.Collision;
using VallaDor.Models;

namespace VallaDor.Objects
{
	public class World : IDisposable
	{
		public const float WorldMaxSize = 524288.0f;
		
		/// <summary>
		/// Index 0 is what PersistentLevel returns, so the list must not be empty while that
		/// property is read; the constructor adds an empty level for that reason.
		/// </summary>
		List<Level.Level>					m_Levels = new List<Level.Level>();
        /// <summary>
        /// Kept in step with m_PlayerControllers by RegisterPlayerController and
        /// UnregisterPlayerController: the dictionary maps a controller to its LocalPlayer, and the
        /// list keeps registration order.
        /// </summary>
        Dictionary<PlayerController, LocalPlayer> m_LocalPlayers = new Dictionary<PlayerController, LocalPlayer>();
        List<PlayerController>				m_PlayerControllers = new List<PlayerController>();		// 0 is master player (splitscreen)
		/// <summary>
		/// Keyed by Actor.ActorId; AddActor ignores a second actor with an id already present.
		/// </summary>
		Dictionary<int, Actor>				m_WorldActors = new Dictionary<int, Actor>();

		/// <summary>
		/// These three lists are filled and emptied only through OnActorComponentAdded and
		/// OnActorComponentRemoved, which sort each component into at most one of them.
		/// </summary>
		List<PrimitiveComponent>	m_Primitives = new List<PrimitiveComponent>();
		List<CollisionComponent>	m_Collisions = new List<CollisionComponent>();
        List<LightComponent>        m_Lights = new List<LightComponent>();

        bool			m_bRenderBounds;
        bool			m_bRenderCollision;
		bool			m_bRenderCollisionShapes;
		bool			m_bRenderPaths;
        string          m_CurrentMap;
        string          m_RequestOpenMap;        

		int				m_Stats_TotalPrimitivesCount;
		int				m_Stats_PrimitivesRendered;

		/// <summary>
		/// fTimeStamp is the entry's age in seconds, starting at 0 in Log and growing in Tick, not
		/// the time it was written.
		/// </summary>
		struct TLogEntryData { public string Text; public float fTimeStamp; };
		List<TLogEntryData>			m_LogEntries = new List<TLogEntryData>();
		
		
		
		/// <summary>
		/// Starts with an empty level so that PersistentLevel and the Levels list are usable before
		/// any map is opened.
		/// </summary>
		internal World()
		{
			Level.Level level = Level.Level.CreateEmptyLevel();
			AddLevel(level);
		}

		
		public void Dispose()
		{
			// Levels are cleared first; the remaining actors are then taken from a copied array
			// because RemoveActor deletes from m_WorldActors, and changing a Dictionary while
			// enumerating its Values throws.
			ClearLevels();

			Actor[] actors = new Actor[m_WorldActors.Values.Count];
			m_WorldActors.Values.CopyTo(actors, 0);
			foreach (Actor actor in actors)
			{
				RemoveActor(actor);
				actor.Dispose();
			}
			m_WorldActors.Clear();

			// Any controller still in m_LocalPlayers here means RemoveActor did not unregister it,
			// which is reported as an error rather than thrown.
			if( m_LocalPlayers.Values.Count > 0 )
				VallaDor.Core.Log.LogError("Disposing world but PlayerControllers still registered.");
		}
		
		/// <summary>
		/// Order matters: sequences and actor Tick run first, then physics, audio, disposal of
		/// pending-delete actors, insertion of actors spawned during this frame, zone updates and
		/// log ageing. Static actors skip both Tick and UpdatePhysics.
		/// </summary>
		public void Tick(TimeSpan DeltaTime)
		{
            foreach( Level.Level level in m_Levels )
            {
                foreach (LevelSequence sequence in level.Sequences)
                {
                    sequence.Tick((float)DeltaTime.TotalSeconds);
                }
            }
            
            foreach (Actor actor in m_WorldActors.Values)
			{
				if( actor.IsStatic == false )
					actor.Tick(DeltaTime);
			}

			// Pending-delete actors are only gathered here and disposed after the loop, so nothing
			// Dispose does runs while m_WorldActors.Values is being enumerated. Such actors also
			// skip physics and zone updates this frame.
			List<Actor> pendingDeleteActors = new List<Actor>();
			List<ZoneActor> actorZones = new List<ZoneActor>();
			foreach (Actor actor in m_WorldActors.Values)
			{
				if (actor.IsPendingDelete)
				{
					pendingDeleteActors.Add(actor);
					continue;
				}

				if( actor.IsStatic == false )
					actor.UpdatePhysics((float)DeltaTime.TotalSeconds);

				if (actor is ZoneActor)
				{
					actorZones.Add(actor as ZoneActor);
				}
			}

			// Update 3d audio
			Engine.Instance.AudioMgr.UpdateListener(this);
			// Audio gets the listener from this world before its own update, so sounds this frame
			// use positions after physics has moved the actors.
			Engine.Instance.AudioMgr.Update((float)DeltaTime.TotalSeconds);

			// Dispose Pending Delete Actors
			foreach (Actor actor in pendingDeleteActors)
				actor.Dispose();
			pendingDeleteActors.Clear();

            // Add Spawned Actors
            foreach( Level.Level level in m_Levels )
                level.AddSpawnedActorsToWorld();

			// Update Actors in Zones
			foreach (ZoneActor za in actorZones)
			{
				za.UpdateZone();
			}

			// Expire old log entries
			for( int i = 0; i < m_LogEntries.Count; )
			{
				// TLogEntryData is a struct, so the copy is aged and written back; i only advances
				// when the entry stays. For example, an entry aged 4.9 s with a 0.2 s frame
				// reaches 5.1 and is removed, and the next entry slides into index i.
				TLogEntryData logEntry = m_LogEntries[i];
				logEntry.fTimeStamp += (float)DeltaTime.TotalSeconds;
				if( logEntry.fTimeStamp > 5.0f )
				{
					m_LogEntries.RemoveAt(i);
				}
				else
				{
					m_LogEntries[i] = logEntry;
					++i;
				}
			}
		}
		
		/// <summary>
		/// Names listed in Engine.Instance.HiddenActors are hidden only for the length of this
		/// pass. Only actors not already hidden are recorded, so restoring at the end never unhides
		/// an actor that was hidden beforehand.
		/// </summary>
		internal void RenderToPickBuffer()
		{
			List<Actor> hidden = null;
			if( Engine.Instance.HiddenActors.Count > 0 )
			{
				foreach( Actor actor in m_WorldActors.Values )
				{
					if( !actor.Hidden )
					{
						if( Engine.Instance.HiddenActors.IndexOf(actor.Name) != -1 )
						{
							actor.Hidden = true;
							if( hidden == null )
								hidden = new List<Actor>();
							hidden.Add(actor);
						}						
					}
				}
			}

			foreach( PrimitiveComponent prim in m_Primitives )
			{
				// A primitive is skipped when its owner is hidden, when it is HiddenGame outside
				// the editor, or when it is HiddenEditor inside the editor; the same test is used
				// by RenderDeferred and RenderPrimitiveBounds.
				bool bHidden = prim.Owner.Hidden || (Engine.Instance.IsEditor == false && prim.HiddenGame) || 
					(Engine.Instance.IsEditor == true && prim.HiddenEditor );
				if( !bHidden )
					prim.RenderToPickBuffer();
			}

			if( hidden != null )
			{
				foreach( Actor actor in hidden )					
					actor.Hidden = false;
			}
		}

		/// <summary>
		/// Draws visible primitives into the deferred targets and then the enabled debug overlays.
		/// hiddenActors hides actors by name for this call only, as in RenderToPickBuffer. With no
		/// selection, primitives are frustum-culled and counted; with a selection, every visible
		/// primitive is drawn without culling or counting, and selected owners get a blue tint.
		/// </summary>
		internal void RenderDeferred(Dictionary<int,Actor> selection, List<string> hiddenActors)
		{
			m_Stats_PrimitivesRendered = 0;
			m_Stats_TotalPrimitivesCount = 0;

			// The frustum comes from view times projection, so it bounds what the current camera
			// sees in world space.
			BoundingFrustum frustum = new BoundingFrustum(Engine.Instance.ViewMatrix * Engine.Instance.ProjectionMatrix);
			List<Actor> hidden = null;
			if( hiddenActors != null )
			{
				foreach (Actor actor in m_WorldActors.Values)
				{
					if (!actor.Hidden)
					{
						if (hiddenActors.IndexOf(actor.Name) != -1)
						{
							actor.Hidden = true;
							if( hidden == null )
								hidden = new List<Actor>();
							hidden.Add(actor);
						}
					}
				}
			}

			if (selection == null)
			{
				foreach (PrimitiveComponent prim in m_Primitives)
				{
					bool bHidden = prim.Owner.Hidden || (Engine.Instance.IsEditor == false && prim.HiddenGame) ||
						(Engine.Instance.IsEditor == true && prim.HiddenEditor);
					if (!bHidden)
					{
						// Transform the bounds into a world space bounding box
						BoxSphereBounds localBounds = prim.Bounds;
						// The sphere is built straight from the bounds' origin and radius, so the
						// frustum test uses those values exactly as prim.Bounds gives them.
						BoundingSphere worldSphere = new BoundingSphere(localBounds.Origin, localBounds.SphereRadius);
						if (frustum.Intersects(worldSphere))
						{
							prim.RenderDeferred(Vector3.Zero);
							m_Stats_PrimitivesRendered++;
						}
					}
					// Counted for every primitive, hidden or not. For example, 10 primitives with
					// 2 hidden and 3 outside the frustum give a total of 10 and 5 rendered.
					m_Stats_TotalPrimitivesCount++;
				}
			}
			else
			{
				foreach (PrimitiveComponent prim in m_Primitives)
				{
					bool bHidden = prim.Owner.Hidden || (Engine.Instance.IsEditor == false && prim.HiddenGame) ||
						(Engine.Instance.IsEditor == true && prim.HiddenEditor);
					if (!bHidden)
					{
						// Selection is keyed by ActorId, so every primitive of a selected actor
						// gets the tint, not just one component.
						if (selection.ContainsKey(prim.Owner.ActorId))
							prim.RenderDeferred(new Vector3(0.15f, 0.15f, 1.0f));
						else
							prim.RenderDeferred(Vector3.Zero);
					}
				}
			}

			if( m_bRenderBounds == true )
			{
				RenderPrimitiveBounds();
			}
			if( m_bRenderCollision == true )
			{
				RenderCollision();
			}

			// Inside the editor, blocking boxes are drawn whatever ShowCollision says; with
			// ShowCollision on they are drawn twice, once by RenderCollision and once here.
			if (Engine.Instance.IsEditor)
			{
				foreach (CollisionComponent collision in m_Collisions)
				{
				    // The editor always draws blocking boxes
				    if (collision.Owner is BlockingBoxActor)
				    {
				        collision.Draw(Color.Red);
				    }
				}
			}

			if( m_bRenderCollisionShapes == true )
			{
				RenderCollisionShapes();
			}

			if( m_bRenderPaths == true )
			{
				RenderPaths();
			}

			if( Engine.Instance.IsEditor )
			{
				RenderZoneActors();
			}

			// Drawn after the overlays and before hidden actors are restored, so the log always
			// appears in deferred passes.
			DrawLog();

			if( hidden != null )
			{
				foreach (Actor actor in hidden)
					actor.Hidden = false;
			}
		}

		/// <summary>
		/// Lights with zero or negative Brightness are dropped before any shader setup. Each
		/// drawing method runs only when its list is non-empty.
		/// </summary>
		internal void RenderLights()
		{
            List<PointLightComponent> pointLights = new List<PointLightComponent>();
            List<DirectionalLightComponent> directionalLights = new List<DirectionalLightComponent>();
            foreach (LightComponent LightComp in m_Lights)
            {
                if( LightComp is DirectionalLightComponent )
                {
                    if (LightComp.Light.Brightness > 0.0f)
                        directionalLights.Add((DirectionalLightComponent)LightComp);
                }
                else if( LightComp is PointLightComponent )
                {
                    if( LightComp.Light.Brightness > 0.0f )
                        pointLights.Add((PointLightComponent)LightComp);
                }
           }

            if (directionalLights.Count > 0)
                DrawDirectionalLights(directionalLights);
            if( pointLights.Count > 0 )
                DrawPointLights(pointLights);
		}

		private void DrawDirectionalLights(List<DirectionalLightComponent> lights)
		{
            if (lights.Count == 0)
                return;

            Camera cam = Engine.Instance.RenderView.Camera;
            Matrix p = Engine.Instance.ProjectionMatrix;
            // ProjectionData holds the projection's x and y scale (M11, M22) and the depth range
            // from near to far clip plane, with which the shader can rebuild view-space positions
            // from the depth map.
            Vector3 ProjectionData = new Vector3(p.M11, p.M22, cam.FarClipPlane - cam.NearClipPlane);
            Viewport vp = Engine.Instance.RenderView.Viewport;
            // The viewport as fractions of the back buffer. For example, a viewport at X 640,
            // width 640 on a 1280-pixel-wide back buffer gives 0.5 for both the offset and the
            // width, so a split-screen half samples only its half of the targets.
            Vector4 ViewportData = new Vector4((float)vp.X / (float)Engine.Instance.Device.PresentationParameters.BackBufferWidth,
                           (float)vp.Y / (float)Engine.Instance.Device.PresentationParameters.BackBufferHeight,
                           (float)vp.Width / (float)Engine.Instance.Device.PresentationParameters.BackBufferWidth,
                           (float)vp.Height / (float)Engine.Instance.Device.PresentationParameters.BackBufferHeight);    
            
            Shaders.Shader shader = Engine.Instance.ResourceMgr.DirectionalLightShader;
            shader.Effect.Parameters["colorMap"].SetValue(Engine.Instance.DiffuseColorRT.GetTexture());
            shader.Effect.Parameters["normalMap"].SetValue(Engine.Instance.NormalRT.GetTexture());
            shader.Effect.Parameters["depthMap"].SetValue(Engine.Instance.DepthRT.GetTexture());
            shader.Effect.Parameters["cameraPosition"].SetValue(cam.Location);
            shader.Effect.Parameters["InvertView"].SetValue(Matrix.Invert(Engine.Instance.ViewMatrix));
            shader.Effect.Parameters["ProjectionData"].SetValue(ProjectionData);
            shader.Effect.Parameters["halfPixel"].SetValue(Engine.Instance.RenderView.HalfPixel);
            shader.Effect.Parameters["Perspective"].SetValue(cam.Projection == Camera.EProjection.Perspective);
            shader.Effect.Parameters["ViewportData"].SetValue(ViewportData);            

            // Shared parameters are set once before Begin; only colour and direction change per
            // light inside the single pass, each followed by shader.Update before the quad is
            // drawn.
            shader.Effect.Begin();
            shader.Effect.Techniques[0].Passes[0].Begin();

            foreach (DirectionalLightComponent DirectionalLight in lights )
            {
                // Set per-shader values, if different for each light
                shader.Effect.Parameters["Color"].SetValue(DirectionalLight.Light.Color.ToVector3());
                shader.Effect.Parameters["lightDirection"].SetValue(DirectionalLight.WorldMatrix.Forward);                
                shader.Update();                
                // Corners at -1 and 1 form a full-screen quad, so a directional light shades every
                // pixel of the view.
                Engine.Instance.RenderView.QuadRenderer.Render(new Vector2(-1, -1), new Vector2(1, 1));
            }
            shader.Effect.Techniques[0].Passes[0].End();
            shader.Effect.End();
		}		

		private void DrawPointLights(List<PointLightComponent> lights)
		{
            if (lights.Count == 0)
                return;

            Camera cam = Engine.Instance.RenderView.Camera;
            Matrix p = Engine.Instance.ProjectionMatrix;
            Vector3 ProjectionData = new Vector3(p.M11, p.M22, cam.FarClipPlane - cam.NearClipPlane);
            Viewport vp = Engine.Instance.RenderView.Viewport;
            Vector4 ViewportData = new Vector4((float)vp.X / (float)Engine.Instance.Device.PresentationParameters.BackBufferWidth,
                           (float)vp.Y / (float)Engine.Instance.Device.PresentationParameters.BackBufferHeight,
                           (float)vp.Width / (float)Engine.Instance.Device.PresentationParameters.BackBufferWidth,
                           (float)vp.Height / (float)Engine.Instance.Device.PresentationParameters.BackBufferHeight);
            
            Shaders.Shader shader = Engine.Instance.ResourceMgr.PointLightShader;            
            shader.Effect.Parameters["colorMap"].SetValue(Engine.Instance.DiffuseColorRT.GetTexture());
            shader.Effect.Parameters["normalMap"].SetValue(Engine.Instance.NormalRT.GetTexture());
            shader.Effect.Parameters["depthMap"].SetValue(Engine.Instance.DepthRT.GetTexture());
            shader.Effect.Parameters["View"].SetValue(Engine.Instance.ViewMatrix);            
            shader.Effect.Parameters["Projection"].SetValue(Engine.Instance.ProjectionMatrix);
            shader.Effect.Parameters["cameraPosition"].SetValue(cam.Location);
            shader.Effect.Parameters["InvertView"].SetValue(Matrix.Invert(Engine.Instance.ViewMatrix));
            shader.Effect.Parameters["ProjectionData"].SetValue(ProjectionData);
            shader.Effect.Parameters["halfPixel"].SetValue(Engine.Instance.RenderView.HalfPixel);
            shader.Effect.Parameters["InvProj"].SetValue(Matrix.Invert(cam.ProjectionMatrix));
            shader.Effect.Parameters["Perspective"].SetValue(cam.Projection == Camera.EProjection.Perspective);
            shader.Effect.Parameters["ViewportData"].SetValue(ViewportData);

            // Depth writes and tests are turned off for the whole light pass and turned back on at
            // the end, together with the cull mode and depth function that the loop changes per
            // light.
            Engine.Instance.Device.RenderState.DepthBufferEnable = false;
            shader.Effect.Begin();
            shader.Effect.Techniques[0].Passes[0].Begin();

            foreach (PointLightComponent LightComp in lights)
            {
                float LightRadius = LightComp.Light.Radius;
                Vector3 LightPostion = LightComp.WorldMatrix.Translation;
                // The unit sphere model is scaled to the light radius and moved to the light, so
                // only pixels inside the light volume are shaded. For example, radius 200 at
                // (0,50,0) gives a sphere of radius 200 centred there.
                Matrix WorldMatrix = Matrix.CreateScale(LightRadius) * Matrix.CreateTranslation(LightPostion);

                float dist = Vector3.Distance(cam.Location, LightPostion);
                // With the camera inside the volume the front faces would sit behind it, so back
                // faces are drawn instead (clockwise culled, depth Greater). For example, radius
                // 100 and the camera 60 units away chooses this branch; 150 units away chooses the
                // other.
                if (dist < LightRadius)
                {
                    Engine.Instance.Device.RenderState.CullMode = CullMode.CullClockwiseFace;
                    Engine.Instance.Device.RenderState.DepthBufferFunction = CompareFunction.Greater;
                }
                else
                {
                    Engine.Instance.Device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                    Engine.Instance.Device.RenderState.DepthBufferFunction = CompareFunction.Less;
                }

                // Set per light info
                shader.Effect.Parameters["World"].SetValue(WorldMatrix);
                shader.Effect.Parameters["Color"].SetValue(LightComp.Light.Color.ToVector3());
                shader.Effect.Parameters["lightRadius"].SetValue(LightRadius);
                shader.Effect.Parameters["lightPosition"].SetValue(LightPostion);
                shader.Effect.Parameters["lightIntensity"].SetValue(LightComp.Light.Brightness);                
                shader.Update();

                // Render volume sphere based on light properties
                foreach (ModelMesh mesh in Engine.Instance.ResourceMgr.SphereModel.Meshes)
                {
                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        Engine.Instance.Device.VertexDeclaration = meshPart.VertexDeclaration;
                        Engine.Instance.Device.Vertices[0].SetSource(mesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);
                        Engine.Instance.Device.Indices = mesh.IndexBuffer;

                        // Draw
                        Engine.Instance.Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, meshPart.BaseVertex, 0, meshPart.NumVertices,
                                                      meshPart.StartIndex, meshPart.PrimitiveCount);
                    }
                }
            }

            shader.Effect.Techniques[0].Passes[0].End();
            shader.Effect.End();

            // Returns the device to depth testing with LessEqual and counter-clockwise culling
            // after all lights are drawn.
            Engine.Instance.Device.RenderState.DepthBufferEnable = true;
            Engine.Instance.Device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            Engine.Instance.Device.RenderState.DepthBufferFunction = CompareFunction.LessEqual;
		}

		public Actor FindActor(int id)
		{
			Actor actor = null;
			// TryGetValue leaves actor null when the id is absent, so a missing id returns null
			// rather than throwing.
			m_WorldActors.TryGetValue(id, out actor);
			return actor;
		}
		/// <summary>
		/// Linear scan over all actors; with duplicate names the first one the dictionary
		/// enumerates is returned, and that order is not guaranteed.
		/// </summary>
		public Actor FindActor(string name)
		{
			foreach (Actor actor in m_WorldActors.Values)
			{
				if (actor.Name == name)
					return actor;
			}
			return null;
		}

		/// <summary>
		/// Index 0 is the first controller registered; an index outside the list throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public PlayerController GetPlayer(int index)
		{
			return m_PlayerControllers[index];
		}

		void RenderPrimitiveBounds()
		{
			foreach( PrimitiveComponent prim in m_Primitives )
			{
				bool bHidden = prim.Owner.Hidden || (Engine.Instance.IsEditor == false && prim.HiddenGame) ||
					(Engine.Instance.IsEditor == true && prim.HiddenEditor);
				if( !bHidden )
				{
					BoxSphereBounds bounds = prim.Bounds;
					Engine.Instance.RenderView.DebugDrawer.DrawBox(bounds.Origin, bounds.BoxExtent, Color.Blue);
					// Every visible primitive gets its axis-aligned box in blue and its bounding
					// sphere in yellow with 32 segments.
					Engine.Instance.RenderView.DebugDrawer.DrawSphere(bounds.Origin, bounds.SphereRadius, 32, Color.Yellow);
				}
			}
		}

		void RenderCollision()
		{
			// Draws all collision components, including those of hidden actors, with their
			// bounding spheres in yellow.
			foreach( CollisionComponent collision in m_Collisions )
			{
				collision.Draw(Color.Red);
				BoundingSphere bs = collision.BoundingSphere;
				Engine.Instance.RenderView.DebugDrawer.DrawSphere(bs.Center, bs.Radius, 32, Color.Yellow);
				
			}
		}

		void RenderCollisionShapes()
		{
			foreach (PrimitiveComponent prim in m_Primitives)
			{
				if (prim is StaticMeshComponent)
				{
					StaticMesh staticMesh = ((StaticMeshComponent)prim).Mesh;
					// Static mesh shapes are placed by the mesh's ObjectMatrix followed by the
					// component's WorldMatrix.
					foreach (CollisionShape shape in staticMesh.CollisionShapes)
						shape.Draw(staticMesh.ObjectMatrix * prim.WorldMatrix);
				}
				if (prim is PreviewStaticMeshComponent)
				{
					StaticMesh staticMesh = ((PreviewStaticMeshComponent)prim).StaticMesh;
					foreach (CollisionShape shape in staticMesh.CollisionShapes)
						shape.Draw(staticMesh.ObjectMatrix * prim.WorldMatrix);
				}
				if( prim is SkeletalMeshComponent )
				{
					SkeletalMesh skelMesh = ((SkeletalMeshComponent)prim).Mesh;

					foreach( CollisionShape shape in skelMesh.CollisionShapes )
					{
						// A shape tied to a bone follows that bone's world matrix; if the bone
						// name is not found in BoneNames the shape is not drawn. Shapes with an
						// empty bone name use the mesh and component matrices.
						if (shape.BoneName.Length > 0)
						{
							int boneId = skelMesh.BoneNames.IndexOf(shape.BoneName);
							if (boneId != -1)
							{
								shape.Draw(((SkeletalMeshComponent)prim).GetBoneWorldMatrix(boneId));
							}
						}
						else
						{
							shape.Draw(skelMesh.ObjectMatrix * prim.WorldMatrix);
						}
					}
				}
			}
		}

		void RenderPaths()
		{
			foreach( Actor actor in m_WorldActors.Values )
			{
				if( actor is PathNode )
				{
					PathNode node = (PathNode)actor;
					
					Vector3 x = Vector3.Zero, z = Vector3.Zero, y = Vector3.Up;
					// QuatUtils.GetAxes fills x, z and y from the node rotation; the y and z axes
					// then set the plane of the yellow radius circle.
					QuatUtils.GetAxes(node.Rotation, out x, out z, out y);

					Engine.Instance.RenderView.DebugDrawer.DrawAxis(node.Location, node.Rotation, 50);
					Engine.Instance.RenderView.DebugDrawer.DrawCircle(node.Location, node.Radius, y, z, 16, Color.Yellow);
					
					foreach( PathNode next in node.NextNodes )
					{
						Vector3 mid_point = (node.Location + next.Location) * 0.5f;
						Vector3 dir = next.Location - node.Location;
						dir.Normalize();
						// The arrow covers half the distance to the next node, and the line below
						// covers the other half. For example, nodes 100 units apart give a 50-unit
						// arrow and a 50-unit line meeting at the midpoint.
						Engine.Instance.RenderView.DebugDrawer.DrawArrow(node.Location, (mid_point - node.Location).Length(), QuatUtils.LookAt(node.Location, next.Location), 25, Color.Yellow);
						Engine.Instance.RenderView.DebugDrawer.DrawLine3D(mid_point, next.Location, Color.Yellow);
					}
				}
			}
		}

		void RenderZoneActors()
		{
			// Zones are drawn only for actors that are not hidden, which includes actors hidden
			// for this pass by name.
			foreach( Actor actor in m_WorldActors.Values )
			{
				if (!actor.Hidden)
				{
					if (actor is ZoneActor)
					{
						ZoneActor zone = (ZoneActor)actor;
						zone.DrawZone();
					}
				}
			}
		}

		/// <summary>
		/// Entries stack downward from y 30, right-aligned 100 pixels from the view's right edge,
		/// each line moved down by its text height plus 2. For example, a view 1280 wide and text
		/// 200 wide gives x 980.
		/// </summary>
		void DrawLog()
		{
			int iyPos = 30;
			for( int i = 0; i < m_LogEntries.Count; ++i )
			{
				TLogEntryData logEntry = m_LogEntries[i];
				Vector2 vMeasure = Engine.Instance.DebugFont.MeasureString(logEntry.Text);
				int xPos = Engine.Instance.RenderView.Width - 100 - (int)vMeasure.X;
				Engine.Instance.RenderView.DebugDrawer.DrawDebugText(logEntry.Text, xPos, iyPos, Color.White, true);
				iyPos += (int)(vMeasure.Y + 2.0f);
			}
		}

		/// <summary>
		/// Rejects actors whose level belongs to another world with a warning, and silently ignores
		/// an ActorId already present. New actors get their components sorted into the render and
		/// collision lists and, if they are player controllers, a LocalPlayer. PostBeginPlay runs
		/// only outside the editor and only when asked; AddLevel passes false and calls it itself
		/// later.
		/// </summary>
		internal void AddActor(Actor actor, bool bNotifyPostBeginPlay)
		{
			if (actor.Level.World == this )
			{
				if (!m_WorldActors.ContainsKey(actor.ActorId))
				{
					m_WorldActors[actor.ActorId] = actor;

					foreach (ActorComponent comp in actor.Components)
					{
						OnActorComponentAdded(actor, comp);
					}

					if (actor is PlayerController)
						RegisterPlayerController((PlayerController)actor);
					
					if (!Engine.Instance.IsEditor)
					{
						if( bNotifyPostBeginPlay )
							actor.PostBeginPlay();
					}
				}
			}
			else
			{
				VallaDor.Core.Log.LogWarning("Trying to add an actor to a world from a level that doesn't belong to it.");
			}
		}

		/// <summary>
		/// Works for any actor: it does not check ownership, and removing an id that is not present
		/// leaves the dictionary unchanged, though components are still taken out of the lists.
		/// </summary>
		internal void RemoveActor(Actor actor)
		{
			foreach (ActorComponent comp in actor.Components)
			{
				OnActorComponentRemoved(actor, comp);
			}

			m_WorldActors.Remove(actor.ActorId);
			if( actor is PlayerController )
				UnregisterPlayerController( (PlayerController)actor );
		}

		internal void OnActorComponentRemoved(Actor actor, ActorComponent component)
		{
			// The else-if order means a component is filed by the first matching type only:
			// primitive before light before collision.
			if( component is PrimitiveComponent )
			{
				m_Primitives.Remove(component as PrimitiveComponent);
			}
			else if( component is LightComponent )
			{
			    m_Lights.Remove(component as LightComponent);
			}
			else if( component is CollisionComponent )
			{
				m_Collisions.Remove(component as CollisionComponent);
			}
		}

		internal void OnActorComponentAdded(Actor actor, ActorComponent component)
		{
			// Uses the same type order as OnActorComponentRemoved so that removal finds the
			// component in the list it was put into. Components of other types are not tracked.
			// List.Add does not reject duplicates; AddActor's id check is what keeps an actor's
			// components from being added twice.
			if( component is PrimitiveComponent )
			{
				m_Primitives.Add(component as PrimitiveComponent);
			}
			else if( component is LightComponent )
			{
			    m_Lights.Add(component as LightComponent);
			}
			else if( component is CollisionComponent )
			{
				m_Collisions.Add(component as CollisionComponent);
			}


		}

		internal void RegisterPlayerController(PlayerController PlayerController)
		{
			if (!m_LocalPlayers.ContainsKey(PlayerController))
			{
				LocalPlayer player = new LocalPlayer();
				player.PlayerController = PlayerController;
				// The first player we create will take the available view for splitscreen
				player.View = null; 
			    // Only the first controller registered outside the editor receives the first view;
			    // every later controller, and every controller in the editor, gets a null View.
			    if (!Engine.Instance.IsEditor && m_LocalPlayers.Count == 0)
			        player.View = Engine.Instance.Views[0];

				m_LocalPlayers.Add(PlayerController, player);
				// Appended after the dictionary entry, so the list order matches registration
				// order and index 0 stays the master player until it is unregistered.
				m_PlayerControllers.Add(PlayerController);
			}
			else
			{
				VallaDor.Core.Log.LogWarning("PlayerController already registered " + PlayerController.ToString());
			}
		}

		internal void UnregisterPlayerController(PlayerController PlayerController)
		{
			// Unregistering a controller that was never registered does nothing and logs nothing.
			if (m_LocalPlayers.ContainsKey(PlayerController))
			{
				m_LocalPlayers.Remove(PlayerController);
				m_PlayerControllers.Remove(PlayerController);
			}
		}

		#region Levels
        public void OpenMap(string filename)
        {
            // All current levels are disposed before the new map is loaded, so only the loaded
            // level remains and becomes PersistentLevel.
            ClearLevels();
            m_CurrentMap = filename;
            Level.Level level = Level.Level.CreateLevel(filename);
            AddLevel(level);
        }

		public void AddLevel(Level.Level level)
		{
			// A level already in this world is left as it is. A level in another world is first
			// removed from there, so its actors leave that world's lists.
			if (level.World != this)
			{
				if (level.World != null)
					level.World.RemoveLevel(level);

				m_Levels.Add(level);
				level.SetWorld(this);

				// Actors enter without PostBeginPlay, so the sequence events below are attached
				// before any actor starts play.
				foreach (Actor actor in level.Actors)
					AddActor(actor, false);

				// Associate all actors to matching sequence events
                if (Engine.Instance.IsEditor == false) 
                {
                    foreach( LevelSequence levelSeq in level.Sequences )
                    {
                        foreach (SequenceObject seqObj in levelSeq.SequenceObjects)
                        {
                            if (seqObj is SequenceEvent)
                            {
                                SequenceEvent seqEvent = (SequenceEvent)seqObj;
                                Actor act = level.FindActor(seqEvent.AssociatedActor);
                                if (act != null)
                                    act.AssociateWithSequenceEvent(seqEvent);
                            }
                        }
                    }

					// Outside the editor the order is: attach sequence events, run PostBeginPlay
					// on every level actor by index, then raise SeqEvent_LevelStart once all
					// actors have begun play.
					for (int i = 0; i < level.Actors.Count; ++i)
						level.Actors[i].PostBeginPlay();

					level.RaiseAllEventsOfClass(typeof(SeqEvent_LevelStart));
                }
			}
		}
		public void RemoveLevel(Level.Level level)
		{
			// A level from another world, or from none, is ignored. Otherwise each of its actors
			// leaves the world lists before the level is detached.
			if (level.World == this)
			{
				foreach (Actor actor in level.Actors)
					RemoveActor(actor);

				m_Levels.Remove(level);
				level.SetWorld(null);
			}
		}

		public int GetLevelIndex(Level.Level level)
		{
			// Reference comparison; returns -1 when the level is not in this world.
			int i = 0;
			foreach (Level.Level levelCur in m_Levels)
			{
				if (levelCur == level)
					return i;
				++i;
			}
			return -1;
		}

		void ClearLevels()
		{
			// The loop ends only when disposing a level takes it out of m_Levels, since index 0 is
			// disposed repeatedly until the count reaches 0.
			while (m_Levels.Count > 0)
				m_Levels[0].Dispose();
			m_Levels.Clear();
		}

		#endregion

		#region Collisions
		/// <summary>
		/// Sweeps an upright cylinder of the given height and radius from origin along displacement
		/// against BlockAll collision. It returns the nearest blocking component, or null. On
		/// return, distance is how far the owner may safely move. With a zero displacement nothing
		/// is tested, null is returned and distance is 0. Components of actors of ignoredTypes are
		/// left out.
		/// </summary>
		public CollisionComponent TraceCylinder(Actor owner, Vector3 origin, float height, float radius, /*in*/ Vector3 displacement, bool bPushActors, out float distance, out Vector3 hitNormal, ref List<Actor> pushedActors, Type[] ignoredTypes = null)
		{
			float minTime = 1.0f;
			distance = displacement.Length();
			hitNormal = Vector3.Zero;
			CollisionComponent hitComp = null;

			if( distance > 0.0f )
			{
				// Broad phase: a sphere of the cylinder's radius centred at half its height, swept
				// along the displacement against each component's bounding sphere.
				BoundingSphere sweepBounds		 = new BoundingSphere(origin + new Vector3(0, height*0.5f, 0), radius);

				// Get collision components that are relevant to the query
				List<CollisionComponent> filteredComponents = new List<CollisionComponent>();
				foreach (CollisionComponent collision in m_Collisions)
				{
					// Skips the mover's own components and anything not BlockAll.
					if (collision.Owner == owner || collision.CollisionType != CollisionComponent.ECollisionType.BlockAll)
						continue;
					if (ignoredTypes != null && IsOfAnyType(collision.Owner, ignoredTypes))
						continue;

					// Sweep bounding spheres
					float inTime;
					BoundingSphere collisionBounds = collision.BoundingSphere;
					if (CollisionUtils.TestMovingSphereSphere(sweepBounds, collisionBounds, displacement, Vector3.Zero, out inTime))
					{
						// add filtered comp
						if (collision.CollisionType == CollisionComponent.ECollisionType.BlockAll)
						{
							filteredComponents.Add(collision);
						}
					}
				}

				{
					// The start is moved back 0.1 along the sweep and the displacement lengthened
					// by 0.1, so a shape already touching at the start is still found. The
					// distance > 0 check above also keeps Normalize away from a zero vector.
					Vector3 sweepDir = displacement;
					sweepDir.Normalize();
					origin -= sweepDir * 0.1f;
					displacement += sweepDir * 0.1f;

					// Only test actual objects that the sweep might collide with
					foreach (CollisionComponent collision in filteredComponents)
					{
						float componentTime = 1.0f;
						Vector3 componentHitNorm = Vector3.Zero;
						bool bIntersects = collision.TraceCylinder(origin, height, radius, displacement, out componentTime, out componentHitNorm);
						if (bIntersects )
						{
							// A pushable owner receives the part of the sweep left after contact
							// and does not block the sweep. pushedActors lists each pushed actor
							// once and must be non-null whenever a push can happen.
							if (bPushActors && owner.CanPushActor(collision.Owner))
							{
								collision.Owner.PushedBy(owner, ((1.0f - componentTime) * displacement));

								// Add to pushed actors
								if (pushedActors.IndexOf(collision.Owner) == -1)
								{
									pushedActors.Add(collision.Owner);
								}

							}
							else
							{
								// The first hit is always taken; later hits replace it only when
								// strictly earlier, so with equal times the first one stays.
								if (hitComp == null || componentTime < minTime)
								{
									minTime = componentTime;
									hitNormal = componentHitNorm;
									hitComp = collision;
								}
							}
						}
					}

					if (hitComp != null)
					{
						// The unextended length is scaled by the hit time and pulled back 0.2 as a
						// gap, then clamped at 0. For example, length 10 and time 0.5 give 4.8;
						// length 0.3 and time 0.5 give 0.
						distance = (distance * minTime) - 0.2f;
						if (distance < 0.0f)
							distance = 0.0f;
					}
				}
			}
			return hitComp;
		}

		/// <summary>
		/// Whether the actor is an instance of one of the types. Kept out of TraceCylinder's loop,
		/// whose per-component scope would otherwise allocate the lambda's closure every pass.
		/// </summary>
		private static bool IsOfAnyType(Actor actor, Type[] types)
		{
			// True when any listed type matches, base classes and interfaces included, because
			// IsInstanceOfType is used; an empty array gives false.
			return Array.Exists(types, t => t.IsInstanceOfType(actor));
		}

		/// <summary>
		/// Same two-phase sweep as TraceCylinder, using the given component's shape and bounding
		/// sphere. It returns no hit normal, does not move the start point back, can skip
		/// components owned by static actors, and keeps no list of pushed actors, so an owner with
		/// several intersecting components is pushed once per component.
		/// </summary>
		public CollisionComponent TraceComponent(CollisionComponent traceComponent, Vector3 displacement, bool bPushActors, bool bOnlyDynamicActors, out float distance)
		{
			float minTime = 1.0f;
			distance = displacement.Length();
			CollisionComponent hitComp = null;

			if( distance > 0.0f )
			{
				BoundingSphere sweepBounds = traceComponent.BoundingSphere;

				// Get collision components that are relevant to the query
				List<CollisionComponent> filteredComponents = new List<CollisionComponent>();
				foreach (CollisionComponent collision in m_Collisions)
				{
					if (collision.Owner == traceComponent.Owner || collision.CollisionType != CollisionComponent.ECollisionType.BlockAll)
						continue;

					if (bOnlyDynamicActors && collision.Owner.IsStatic)
						continue;

					// Sweep bounding spheres
					float inTime;
					BoundingSphere collisionBounds = collision.BoundingSphere;
					if (CollisionUtils.TestMovingSphereSphere(sweepBounds, collisionBounds, displacement, Vector3.Zero, out inTime))
					{
						filteredComponents.Add(collision);
					}
				}

				// Only test actual objects that the sweep might collide with
				{
					Vector3 sweepDir = displacement;
					sweepDir.Normalize();
					// Only the displacement is lengthened here, so contacts exactly at the start
					// are not looked for behind it as in TraceCylinder; the same 0.2 gap is taken
					// off below.
					displacement += sweepDir * 0.1f;

					foreach (CollisionComponent collision in filteredComponents)
					{
						float componentTime = 1.0f;
						bool bIntersects = collision.TraceComponent(traceComponent, displacement, out componentTime);
						if (bIntersects)
						{
							if (bPushActors && traceComponent.Owner.CanPushActor(collision.Owner))
							{
								collision.Owner.PushedBy(traceComponent.Owner, ((1.0f - componentTime) * displacement));
							}
							else
							{
								if (hitComp == null || componentTime < minTime)
								{
									minTime = componentTime;
									hitComp = collision;
								}
							}
						}
					}

					if (hitComp != null)
					{
						distance = (distance * minTime) - 0.2f;
						if (distance < 0.0f)
							distance = 0.0f;
					}
				}
			}
			return hitComp;
		}
		#endregion

		#region Cameras
		/// <summary>
		/// Only the master controller at index 0 moves a camera, and only when its LocalPlayer has
		/// a view with a camera, which in practice means the first controller registered outside
		/// the editor.
		/// </summary>
		public void UpdateCameras(float fDeltaTime)
		{
			if (m_PlayerControllers.Count > 0)
			{
				LocalPlayer pawn = new LocalPlayer();
				if (m_LocalPlayers.TryGetValue(m_PlayerControllers[0], out pawn))
				{
					if (pawn.View != null && pawn.View.Camera != null)
					{
						float fov = pawn.View.Camera.FOV;
						Vector3 loc = pawn.View.Camera.Location;
						Quaternion rot = pawn.View.Camera.Rotation;

						// The camera's current values go in by reference and whatever the
						// controller leaves in them is written back, so an unchanged value keeps
						// the camera as it was.
						pawn.PlayerController.UpdateCamera(ref loc, ref rot, ref fov, fDeltaTime);

						pawn.View.Camera.FOV = fov;
						pawn.View.Camera.Location = loc;
						pawn.View.Camera.Rotation = rot;
					}
				}
			}
		}

		#endregion

		// Debug Methods
		public void Log( string text )
		{
			// Entries start at age 0; DrawLog shows them until Tick has aged them past 5 seconds.
			TLogEntryData logEntry;
			logEntry.Text = text;
			logEntry.fTimeStamp = 0.0f;
			m_LogEntries.Add(logEntry);
		}

		// Members
		public Level.Level PersistentLevel { get { return m_Levels[0]; } }
		/// <summary>
		/// These return the live collections, so changes made through them bypass the registration
		/// done by AddActor, AddLevel and the controller methods.
		/// </summary>
		public List<Level.Level> Levels { get { return m_Levels; } }
		public Dictionary<int, Actor> Actors { get { return m_WorldActors; } }
		public Dictionary<PlayerController, LocalPlayer> LocalPlayers { get { return m_LocalPlayers; } }
		public List<PlayerController> PlayerControllers { get { return m_PlayerControllers; } }

		public bool ShowBounds { get { return m_bRenderBounds; } set { m_bRenderBounds = value; } }
        public bool ShowCollision { get { return m_bRenderCollision; } set { m_bRenderCollision = value; } }
		public bool ShowCollisionShapes { get { return m_bRenderCollisionShapes; } set { m_bRenderCollisionShapes = value; } }
		public bool ShowPaths { get { return m_bRenderPaths; } set { m_bRenderPaths = value; } }

        public string CurrentMap { get { return m_CurrentMap; } }
        public string RequestOpenMap { get { return m_RequestOpenMap; } set { m_RequestOpenMap = value; } }

		/// <summary>
		/// Both are reset by every RenderDeferred call but counted only when no selection is
		/// passed, so a selection pass leaves both at zero.
		/// </summary>
		public int Stats_TotalPrimitivesCount { get { return m_Stats_TotalPrimitivesCount; } }
		public int Stats_PrimitivesRendered { get { return m_Stats_PrimitivesRendered; } }
	}
}
