using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2_Library.InstancedModelProcessor
{
    /// <summary>
    /// A model drawn many times in one call (content asset, read with XmlSerializer): its parts, each
    /// with its effect and the most instances a call draws.
    /// </summary>
    public class InstancedModel : IContentLoaded
    {
        [XmlElement("Part")]
        public List<InstancedModelPart> Parts = new List<InstancedModelPart>();

        [XmlIgnore]
        public ReadOnlyCollection<InstancedModelPart> ModelParts { get { return Parts.AsReadOnly(); } }

        [XmlIgnore]
        public InstancingTechnique InstancingTechnique { get; private set; }

        /// <summary>Loads each part's effect and finds the graphics device.</summary>
        public void OnLoaded(ContentManager content)
        {
            IGraphicsDeviceService service = content.ServiceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            if (service == null)
                throw new InvalidOperationException("No graphics device service to draw the instanced model with.");
            foreach (InstancedModelPart part in Parts)
                part.Initialize(service.GraphicsDevice, content.Load<Effect>(part.EffectAsset));
        }

        /// <summary>Picks the technique named after the instancing technique in every part's effect; the instance data (stream 1) has these elements.</summary>
        public void SetInstancingTechnique(InstancingTechnique technique, VertexElement[] instanceVertexElements)
        {
            InstancingTechnique = technique;
            foreach (InstancedModelPart part in Parts)
                part.SetInstancingTechnique(technique, instanceVertexElements);
        }
    }
}
