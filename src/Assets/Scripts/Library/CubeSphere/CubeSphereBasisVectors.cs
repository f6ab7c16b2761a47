/*
 * Holds a lazily built, shared 6-by-3 table of unit vectors that describes each cube face: a local
 * x axis, a local y axis and the outward normal. The face constants select the row and the vector
 * constants select the column, so basisVectors[posYFace, localNormalVector] is (0,1,0).
 */
using UnityEngine;



namespace CubeSphere {



    public class BasisVectors {

        /// <summary>
        /// Face indices 0 to 5 are the first index of basisVectors and match the row order filled
        /// in by the getter.
        /// </summary>
        public const int negXFace = 0;

        public const int posXFace = 1;

        public const int negYFace = 2;

        public const int posYFace = 3;

        public const int negZFace = 4;

        public const int posZFace = 5;

        /// <summary>
        /// Vector indices 0 to 2 are the second index of basisVectors.
        /// </summary>
        public const int localXVector = 0;

        public const int localYVector = 1;

        public const int localNormalVector = 2;

        /// <summary>
        /// Stays null until the first read of basisVectors, which fills it once and reuses it
        /// afterwards.
        /// </summary>
        private static Vector3[,] _basisVectors = null;



        public static Vector3[,] basisVectors {

            get {

                if (_basisVectors == null) {

                    // Create and populate basis vectors array

                    _basisVectors = new Vector3[6, 3];

                    // [0] Face vector NegativeX

                    _basisVectors[0, 0] = new Vector3(0f, 0f, -1f);

                    _basisVectors[0, 1] = new Vector3(0f, 1f, 0f);

                    _basisVectors[0, 2] = new Vector3(-1f, 0f, 0f);

                    // [1] Face vector PositiveX

                    _basisVectors[1, 0] = new Vector3(0f, 0f, 1f);

                    _basisVectors[1, 1] = new Vector3(0f, 1f, 0f);

                    _basisVectors[1, 2] = new Vector3(1f, 0f, 0f);

                    // [2] Face vector NegativeY

                    _basisVectors[2, 0] = new Vector3(1f, 0f, 0f);

                    _basisVectors[2, 1] = new Vector3(0f, 0f, -1f);

                    _basisVectors[2, 2] = new Vector3(0f, -1f, 0f);

                    // [3] Face vector PositiveY

                    _basisVectors[3, 0] = new Vector3(1f, 0f, 0f);

                    _basisVectors[3, 1] = new Vector3(0f, 0f, 1f);

                    _basisVectors[3, 2] = new Vector3(0f, 1f, 0f);

                    // [4] Face vector NegativeZ

                    _basisVectors[4, 0] = new Vector3(1f, 0f, 0f);

                    _basisVectors[4, 1] = new Vector3(0f, 1f, 0f);

                    _basisVectors[4, 2] = new Vector3(0f, 0f, -1f);

                    // [5] Face vector PositiveZ

                    _basisVectors[5, 0] = new Vector3(-1f, 0f, 0f);

                    _basisVectors[5, 1] = new Vector3(0f, 1f, 0f);

                    _basisVectors[5, 2] = new Vector3(0f, 0f, 1f);

                  }

                // The same array instance is returned on every read, so a caller that writes into
                // it changes the table for all other users.
                return _basisVectors;

              }

          }

      }

}
