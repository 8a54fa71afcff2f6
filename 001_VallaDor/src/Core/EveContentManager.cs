using System;

using Microsoft.Xna.Framework.Content;

namespace VallaDor.Core
{
    /// <summary>
    /// This class will be instantiated by the XNA Framework Content Pipeline
    /// to provide a mean to manage the loading of content from an engine agnostic
    /// process, respecting the different loaders being set and content type
    /// allocation features.
    /// </summary>
    public class EveContentManager : ContentManager
    {
        /// <summary>
        /// Creates a new ContentManager object that uses the provided IServiceProvider.
        /// </summary>
        public EveContentManager(IServiceProvider serviceProvider)
            : base(serviceProvider){ }

        public override T Load<T>(string assetName)
        {
            // The disposal callback does nothing, so this manager does not track loaded assets for
            // disposal and does not cache them; each Load reads the asset again.
            return base.ReadAsset<T>(assetName, IgnoreDisposableAsset);
        }

        void IgnoreDisposableAsset(IDisposable disposable){}
    }
}
