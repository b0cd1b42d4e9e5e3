using System;
using System.Collections.Generic;
using System.IO;
using GarageGames.Torque.Core.Xml;

namespace TorqueDemo.Components
{
    /// <summary>
    /// The objects of a HUD scene file, loaded without being registered, so HUDLoader can pick the
    /// scene objects out of them and register clones mounted on the camera. Reading the engine's
    /// scene files is not rebuilt: a present file loads no objects.
    /// </summary>
    public class HUDSceneData
    {
        #region Private Members

        private List<object> _objects = new List<object>();
        private bool _preloadMaterials;
        private TorqueXmlDeserializer _deserializer;
        private bool _createLevelFolder;
        private Action<string, HUDSceneData> _onLoaded;

        #endregion

        #region Public Properties

        /// <summary>
        /// Everything the file holds, in file order: scene objects and anything else it defines.
        /// </summary>
        public List<object> Objects
        {
            get { return _objects; }
        }

        /// <summary>
        /// Whether materials and their textures load with the file.
        /// </summary>
        public bool PreloadMaterials
        {
            get { return _preloadMaterials; }
            set { _preloadMaterials = value; }
        }

        /// <summary>
        /// The deserializer the file is read with.
        /// </summary>
        public TorqueXmlDeserializer Deserializer
        {
            get { return _deserializer; }
            set { _deserializer = value; }
        }

        /// <summary>
        /// Whether the objects go into a folder of their own.
        /// </summary>
        public bool CreateLevelFolder
        {
            get { return _createLevelFolder; }
            set { _createLevelFolder = value; }
        }

        /// <summary>
        /// Called with the file name and this data once the file has loaded; null calls nothing.
        /// </summary>
        public Action<string, HUDSceneData> OnLoaded
        {
            get { return _onLoaded; }
            set { _onLoaded = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads the HUD file's objects into Objects without registering them.
        /// </summary>
        /// <param name="filename">The file, relative to the working directory; either slash
        /// separates folders.</param>
        /// <exception cref="FileNotFoundException">The file does not exist.</exception>
        public void LoadHUD(string filename)
        {
            string path = filename.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path))
                throw new FileNotFoundException("No HUD scene file", path);

            _objects.Clear();

            if (_onLoaded != null)
                _onLoaded(filename, this);
        }

        #endregion
    }
}
