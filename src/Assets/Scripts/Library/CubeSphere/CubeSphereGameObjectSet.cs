/*
 * Builds a cube-sphere in the scene: a root GameObject with six child objects, one per face, each
 * given a MeshFilter holding the matching mesh from a MeshSet and a MeshRenderer. Every
 * constructor runs Initialize first, because the materialSet setter writes into the renderer array
 * that Initialize creates. Properties then fan changes out to all six faces (layer, renderer
 * visibility and materials), and Dispose tears down the components and objects.
 */
using System;

using UnityEngine;



namespace CubeSphere {



    public class GameObjectSet : IDisposable {

        private string _name;

        private GameObject _rootGameObject;

        private GameObject[] _gameObjects;

        private MeshFilter[] _meshFilters;

        private MeshRenderer[] _meshRenderers;

        private MaterialSet _materialSet;

        private bool disposed = false;



        /// <summary>
        /// With no material given, a Diffuse shader material is created, and MaterialSet copies it
        /// into six separate instances that the set owns.
        /// </summary>
        public GameObjectSet(string name, MeshSet meshSet) {

            Initialize(name, meshSet);

            materialSet = new MaterialSet(new Material(Shader.Find("Diffuse")), true);

          }



        public GameObjectSet(string name, MeshSet meshSet, MaterialSet materialSet) {

            Initialize(name, meshSet);

            this.materialSet = materialSet;

          }



        public GameObjectSet(string name, MeshSet meshSet, Material defaultMaterial) {

            Initialize(name, meshSet);

            materialSet = new MaterialSet(defaultMaterial, true);

          }



        public string name {

            get { return _name; }

          }



        public GameObject rootGameObject {

            get { return _rootGameObject; }

          }



        public GameObject[] gameObjects {

            get { return _gameObjects; }

          }



        public int layer {

            get { return _rootGameObject.layer; }

            set {

                _rootGameObject.layer = value;

                for(int x = 0; x < 6; x++){

                    _gameObjects[x].layer = value;

                  }

              }

          }



        public MeshFilter[] meshFilters {

            get { return _meshFilters; }

          }



        public MeshRenderer[] meshRenderers {

            get { return _meshRenderers; }

          }



        public bool areRenderersEnabled {

            // Reports true only when all six face renderers are enabled; a single disabled face
            // makes it false.
            get {

                for(int x = 0; x < 6; x++) {

                    if(!_meshRenderers[x].enabled)

                        return false;

                  }

                return true;

              }

            set {

                for(int x = 0; x < 6; x++) {

                    _meshRenderers[x].enabled = value;

                  }

              }

          }



        public MaterialSet materialSet {

            get { return _materialSet; }

            set {

                _materialSet = value;

                for(int x = 0; x < 6; x++) {

                    // Assigning null clears every face's material; otherwise face x takes
                    // materials[x], so the set must hold six entries.
                    _meshRenderers[x].material =

                      (value == null ? null : _materialSet.materials[x]);

                  }

              }

          }



        private void Initialize(string name, MeshSet meshSet) {

            // A null MeshSet is rejected up front as a NullReferenceException with a message,
            // instead of failing later on meshSet.meshes.
            if(meshSet == null)

                throw new NullReferenceException(

                  "CubeSphere.GameObjectSet constructor passed a null CubeSphere.MeshSet.");

            P.X.Start("Base object");

            _name = name;

            _rootGameObject = new GameObject(_name);

            P.X.Next("Face arrays");

            _gameObjects = new GameObject[6];

            _meshFilters = new MeshFilter[6];

            _meshRenderers = new MeshRenderer[6];

            for(int x = 0; x < 6; x++) {

                P.X.Next("Face GO");

                // Face objects are named from the root name plus their index, so the name Planet
                // gives Planet (side 0) through Planet (side 5).
                _gameObjects[x] = new GameObject(_name + " (side " + x + ")");

                P.X.Next("Face transform");

                // Parenting each face and then resetting its local position, rotation and scale
                // makes it coincide with the root, so moving the root moves the whole sphere.
                _gameObjects[x].transform.parent = _rootGameObject.transform;

                _gameObjects[x].transform.localPosition = Vector3.zero;

                _gameObjects[x].transform.localRotation = Quaternion.identity;

                _gameObjects[x].transform.localScale = Vector3.one;

                P.X.Next("Face mesh");

                _meshFilters[x] = _gameObjects[x].AddComponent<MeshFilter>();

                _meshFilters[x].mesh = meshSet.meshes[x];

                P.X.Next("Face renderer");

                _meshRenderers[x] = _gameObjects[x].AddComponent<MeshRenderer>();

              }

            P.X.End();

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

                    // Unity defers Object.Destroy to the end of the frame. The MaterialSet
                    // assigned to the faces is not disposed here, so whoever holds it must dispose
                    // it separately.
                    UnityEngine.Object.Destroy(_meshRenderers[x]);

                    UnityEngine.Object.Destroy(_meshFilters[x]);

                    UnityEngine.Object.Destroy(_gameObjects[x]);

                  }

                UnityEngine.Object.Destroy(_rootGameObject);



                // When disposing is true, only the array references are dropped; the destroy calls
                // above run either way, and the disposed flag makes any repeat call do nothing.
                if(disposing) {

                    _meshFilters = null;

                    _meshRenderers = null;

                    _gameObjects = null;

                  }



                disposed = true;

            }

          }

      }

}
