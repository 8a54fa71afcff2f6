namespace VallaDor.Materials
{
    using System;
    using System.Reflection;
    using System.Xml;
    using Microsoft.Xna.Framework.Graphics;
    using VallaDor.Core;
    using VallaDor.Shaders;

    /// <summary>
    /// Material resource that owns its shader references and returns them to the resource manager
    /// when disposed.
    /// </summary>
    public abstract class BaseMaterial : Resource
    {
        protected Shader m_Shader = null;
        protected ShaderSkin m_SkinShader = null;

        public static string FileExtension
        {
            get { return "mat"; }
        }

        public Shader Shader
        {
            get
            {
                return m_Shader;
            }
        }

        public ShaderSkin SkinShader
        {
            get
            {
                return m_SkinShader;
            }
        }


        /// <summary>
        /// Factory for material creation. This factory method handles both editor
        /// versions for resource loading, as well as release builds that load
        /// compiled XNB assets
        /// </summary>
        /// <param name="resname">The name of the material to load</param>
        /// <returns>The loaded material</returns>
        public static BaseMaterial CreateMaterial(ResourceName resname)
        {
            BaseMaterial material = null;
            // The editor reads XML .mat files from the data directory; the game loads compiled
            // assets by LoadPath.
            if (Engine.Instance.IsEditor)
            {
                // Edit mode, load MAT file from content folder as XML
                material = CreateMaterialFromFile(GetResourceDataPath(resname));
            }
            else
            {
                // Game mode, load pre-compiled XNB
                material = Engine.Instance.LoadAsset<BaseMaterial>(resname.LoadPath);
            }

            // A material that loads but fails Init is dropped and null is returned.
            if (material != null && material.Init(resname))
            {
                return material;
            }
            return null;
        }

        public static BaseMaterial CreateMaterialFromFile(string filename)
        {
            BaseMaterial material = null;

            // Reads back what WriteToFile writes: the material class, then one element per
            // property, named after it, with its type name and its text.
            XmlDocument xmlIn = new XmlDocument();
            xmlIn.Load(filename);
            material = (BaseMaterial)Activator.CreateInstance(Type.GetType(xmlIn.DocumentElement["MaterialClass"].InnerText));
            foreach (XmlElement prop in xmlIn.DocumentElement.ChildNodes)
            {
                if (prop.Name != "MaterialClass")
                {
                    Serialization.AssignObjectProperty(material, prop.Name, prop.GetAttribute("Type"), prop.InnerText);
                }
            }

            return material;
        }

        public void WriteToFile(string filename)
        {
            // Writes the concrete type name and then every public property that has both a getter
            // and a setter, as ToString text with its type name.
            XmlWriter xmlOut = XmlWriter.Create(filename);
            xmlOut.WriteStartDocument();
            xmlOut.WriteStartElement("vallaDor_1.0_Material");

            xmlOut.WriteStartElement("MaterialClass");
            xmlOut.WriteValue(GetType().AssemblyQualifiedName);
            xmlOut.WriteEndElement();

            // Reflection also picks up derived-class properties such as the texture names and
            // colours.
            foreach (PropertyInfo prop in GetType().GetProperties())
            {
                if (prop.CanRead && prop.CanWrite)
                {
                    xmlOut.WriteStartElement(prop.Name);
                    xmlOut.WriteAttributeString("Type", prop.PropertyType.AssemblyQualifiedName);

                    object value = prop.GetValue(this, null);
                    if (value != null)
                    {
                        xmlOut.WriteValue(value.ToString());
                    }
                    else
                    {
                        // A null value is written as an empty element so the element is still
                        // present.
                        xmlOut.WriteValue("");
                    }

                    xmlOut.WriteEndElement();
                }
            }

            xmlOut.WriteEndElement();
            xmlOut.WriteEndDocument();
            xmlOut.Close();
        }

        public override void Dispose()
        {
            // Each shader is released once and its field nulled, so a second Dispose does not
            // release it again.
            if (m_Shader != null)
            {
                Engine.Instance.ResourceMgr.ReleaseShader(m_Shader);
                m_Shader = null;
            }

            if (m_SkinShader != null)
            {
                Engine.Instance.ResourceMgr.ReleaseShader(m_SkinShader);
                m_SkinShader = null;
            }
            base.Dispose();
        }

        public virtual void Update(float fDeltaSeconds)
        {
        }

        /// <summary>
        /// Gets the resource path for a resource
        /// </summary>
        public static string GetResourceDataPath(ResourceName resname)
        {
            // For example, LoadPath "Packages/A/B" gives DataDirectory/Packages/A/B.mat.
            return Directories.DataDirectory + System.IO.Path.DirectorySeparatorChar + resname.LoadPath + "." + FileExtension;
        }
    }
}
