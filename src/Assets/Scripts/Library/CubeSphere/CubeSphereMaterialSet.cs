/*
 * Keeps one Material per cube face, six in all, and lets a texture be set across all of them in
 * one call. Dispose destroys the materials only when the set owns them. The first constructor sets
 * that ownership flag from doMakeCopies; the other constructors keep its default of true.
 */
using System;

using UnityEngine;



namespace CubeSphere {



    public class MaterialSet : IDisposable {

        private Material[] _materials;

        private bool disposed = false;

        private bool _ownsMaterials = true;



        public MaterialSet(Material material, bool doMakeCopies) {

            Initialize();

            _ownsMaterials = doMakeCopies;

            for(int x = 0; x < 6; x++) {

                // With copies, each face gets its own material instance, so changing one face's
                // texture leaves the other faces and the source material untouched; without
                // copies, all six slots share the one material.
                if(doMakeCopies)

                    _materials[x] = new Material(material);

                else

                    _materials[x] = material;

              }

          }



        public MaterialSet(Material[] materials) {

            Initialize();

            for(int x = 0; x < 6; x++) {

                // Only the references are copied, so the passed array needs at least six entries
                // and its materials stay shared with the caller.
                _materials[x] = materials[x];

              }

          }



        public MaterialSet(GameObjectSet gameObjectSet) {

            Initialize();

            for(int x = 0; x < 6; x++) {

                // Reading Renderer.material makes Unity give that renderer its own material
                // instance, so this collects per-renderer materials.
                _materials[x] = gameObjectSet.meshRenderers[x].material;

              }

          }



        public Material[] materials {

            get { return _materials; }

          }



        private void Initialize() {

            _materials = new Material[6];

            for(int x = 0; x < 6; x++) {

                _materials[x] = null;

              }

          }



        public void Dispose()

          {

            Dispose(true);

            GC.SuppressFinalize(this);

          }



        protected void Dispose(bool disposing)

          {

            if(!disposed)

            {

                for(int x = 0; x < 6; x++) {

                    if(_ownsMaterials)
                        UnityEngine.Object.Destroy(_materials[x]);

                  }

                if(disposing) {

                    _materials = null;

                  }



                disposed = true;

            }

          }



        public bool isDisposed {

            get { return disposed; }

          }



        public void ApplyTextures(string propertyName, Texture2D texture) {

            for(int x = 0; x < 6; x++) {

                _materials[x].SetTexture(propertyName, texture);

              }

          }



        public void ApplyTextures(string propertyName, Texture2D[] textures) {

            for(int x = 0; x < 6; x++) {

                _materials[x].SetTexture(propertyName, textures[x]);

              }

          }



        public void ApplyTextures(string propertyName, TextureSet textureSet) {

            for(int x = 0; x < 6; x++) {

                // Unlike the other overloads, this one skips faces whose material lacks the
                // property instead of setting it.
                if(_materials[x].HasProperty(propertyName))

                    _materials[x].SetTexture(propertyName, textureSet.textures[x]);

              }

          }

      }

}
