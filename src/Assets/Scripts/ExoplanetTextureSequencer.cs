using System;
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Explorer
{
    /// <summary>
    /// Preset for one kind of exoplanet surface. Colors are 0-255 per channel. In each variance
    /// array, as RandomizeColor reads it, index 0 is a hue shift in degrees and indexes 1 to 3 are
    /// saturation, brightness and alpha shifts as 0-1 fractions. An all-zero variance leaves the
    /// color unchanged apart from rounding.
    /// </summary>
    public class ShaderType
    {
        /// <summary>
        /// BuildShaderString emits baseMaps[0] through baseMaps[numOfBaseMaps - 1], so the count
        /// must not exceed the array length. The same holds for numOfNormMaps and normMaps.
        /// </summary>
        public int numOfBaseMaps; // Number of Base Maps to use.
        public int numOfNormMaps; // Number of Normal Maps to use.
        /// <summary>
        /// A count from min to max inclusive is drawn and that many entries are taken from
        /// detailMaps, so max must not exceed detailMaps.Length.
        /// </summary>
        public int minNumOfDetailMaps; // Minimum Number of Detail Maps to use. Can be any number from 0 - 3, as long as it is not greater than the maximum number.
        public int maxNumOfDetailMaps; // Maximum Number of Detail Maps to use. Can be any number from 0 - 3, as long as it is not less than the minimum number. 
        public float minNormExaggeration; // Minimum Normal Map Exaggeration.
        public float maxNormExaggeration; // Maximum Normal Map Exaggeration.
        public float[] baseRColor; // R, G, B, A of Color1 value.
        public float[] baseRColorVariance; // Amount to Randomize Color1, NOT normalized 0-1.
        public float[] baseGColor; // R, G, B, A of Color2 value.
        public float[] baseGColorVariance; // Amount to Randomize Color2, NOT normalized 0-1.
        public float[] baseBColor; // R, G, B, A of Color3 value.
        public float[] baseBColorVariance; // Amount to Randomize Color3, NOT normalized 0-1.
        public float[] detail1Color; // R, G, B, A of Color5 value.
        public float[] detail1ColorVariance; // Amount to Randomize Color5, NOT normalized 0-1.
        public float[] detail2Color; // R, G, B, A of Color 6 value.
        public float[] detail2ColorVariance; // Amount to Randomize Color6, NOT normalized 0-1.
        public float[] detail3Color; // R, G, B, A of Color7 value.
        public float[] detail3ColorVariance; // Amount to Randomize Color7, NOT normalized 0-1.
        public string[] baseMaps; // Base maps to use.
        public string[] normMaps; // Normal maps to use.
        public string[] detailMaps; // Potential detail maps to use.
        public bool matchNormMaps; // Does the Number of Normal Maps have to match the Number of Base Maps?
        /// <summary>
        /// Set only by the ThisIs methods; while it is false, BuildShaderString leaves output
        /// untouched.
        /// </summary>
        public bool isInitiated; // Has this been assigned?

        public ShaderType()
        {
        }

        public void ThisIsGasGiant()
        {
            // detailMaps5 and detailMaps7 have wide color distribution, detailMaps7 tints subtly.
            minNumOfDetailMaps = 2;
            maxNumOfDetailMaps = 3;
            minNormExaggeration = 0f;
            maxNormExaggeration = 0.1f;
            baseRColor = new float[] {205, 69, 69, 255};
            baseRColorVariance = new float[4];
            baseGColor = new float[] {56, 197, 56, 255};
            baseGColorVariance = new float[4];
            baseBColor = new float[] {83, 83, 196, 255};
      baseBColorVariance = new float[4];
            detail1Color = new float[] {169, 162, 132, 128};
            // Hue may move up to 180 degrees either way, so these colors can land anywhere on the
            // wheel. Alpha 128 with variance 0.5 gives roughly 0 to 255.
            detail1ColorVariance = new float[]  { 180, 0, 0.1f, 0.5f};
            detail2Color = new float[] {66, 92, 131, 128};
            detail2ColorVariance = new float[] { 180, 0, 0.1f, 0.5f};
            detail3Color = new float[] {230, 122, 101, 128};
            detail3ColorVariance = new float[] { 180, 0, 0.1f, 0.5f};
            baseMaps = new[] {"base5.png", "base6.png"}; // only 1 can be used; no alpha values; it's pretty smooth
            normMaps = new[] {"norm5.png"};  // base5 has to use norm5; no alpha values on the norm map; it's pretty smooth
            detailMaps = new[] {"detail5.png", "detail6.png", "detail7.png"}; // all 3 can be used at 128 alpha
            // Only base5.png is emitted, because maps are taken from index 0 and the count is 1.
            numOfBaseMaps = 1; // Number of Base Maps to use.
            numOfNormMaps = normMaps.Length; // Number of Normal Maps to use.
            matchNormMaps = false; // Does the Number of Normal Maps have to match the Number of Base Maps?
            isInitiated = true;
      }

        public void ThisIsHotJupiter()
        {
            // baseMaps6, detailMaps5, detailMaps6, detailMaps7 are similar and can all be tinted separately for variety.
            minNumOfDetailMaps = 2;
            maxNumOfDetailMaps = 3;
            minNormExaggeration = 0f;
            maxNormExaggeration = 0.1f;
            baseRColor = new float[] {255, 0, 0, 255};
            baseRColorVariance = new float[4];
            baseGColor = new float[] {0, 255, 0, 255};
            baseGColorVariance = new float[4];
            baseBColor = new float[] {0, 0, 255, 255};
      baseBColorVariance = new float[4];
            detail1Color = new float[] {255, 119, 0, 128};
            detail1ColorVariance = new float[] { 5, 0, 0.1f, 0.5f};
            detail2Color = new float[] {255, 80, 0, 128};
            detail2ColorVariance = new float[] { 10, 0, 0.1f, 0.5f};
            detail3Color = new float[] {255, 225, 0, 128};
            detail3ColorVariance = new float[] { 5, 0, 0.1f, 0.5f};
            baseMaps = new[] {"base6.png"}; // no alpha values, similar textures
            normMaps = new[] {"norm5.png"}; // no alpha values, similar textures
            detailMaps = new[] {"detail5.png", "detail6.png", "detail7.png"}; // all 3 can be used at 128 alpha, similar textures, random ones can align with basemap
            numOfBaseMaps = baseMaps.Length; // Number of Base Maps to use.
            numOfNormMaps = normMaps.Length; // Number of Normal Maps to use.
            matchNormMaps = false; // Does the Number of Normal Maps have to match the Number of Base Maps?
            isInitiated = true;
      }

        public void ThisIsLavaAtmos()
        {
            // Use of Alpha is recommended to get a stronger contrast. Use minNumOfDetailMaps = 2 & maxNumOfDetailMaps = 2
      // to use less detail maps in a view, or more samples per detail map.
      minNormExaggeration = 0f;
      maxNormExaggeration = 1f;
            minNumOfDetailMaps = 1;
            maxNumOfDetailMaps = 2;
            baseRColor = new float[] {255, 240, 51, 255};
            baseRColorVariance = new float[]  { 10, 0.1f, 0.1f, 0 };
            baseGColor = new float[] {230, 84, 74, 255};
            baseGColorVariance = new float[] { 10, 0.1f, 0.1f, 0};
            baseBColor = new float[] { 15, 11, 3, 255};
            baseBColorVariance = new float[] { 10, 0.1f, 0.1f, 0};
            detail1Color = new float[] {255, 255, 255, 212};
            detail1ColorVariance = new float[] { 0, 0, 0, 0.1f };
            detail2Color = new float[] {255, 255, 199, 53};
            detail2ColorVariance = new float[] { 0, 0, 0, 0.1f };
            detail3Color = new float[] {0, 0, 0, 0};
            detail3ColorVariance = new float[4];
            baseMaps = new[] {"base2.png", "base4.png"};
            normMaps = new[] {"norm2.png", "norm4.png"}; // Same exact order as base maps.
            detailMaps = new[] {"detail1.png", "detail2.png", "detail3.png", "detail4.png"}; // 3 can be used with alpha on detail3.png.
            numOfBaseMaps = baseMaps.Length;
            numOfNormMaps = normMaps.Length; // Number of Normal Maps to use.
            matchNormMaps = true; // Does the Number of Normal Maps have to match the Number of Base Maps?
            isInitiated = true;
        }

        public void ThisIsLavaNoAtmos()
        {
            // Get a weaker contrast of the Lava with this shader. Use of alpha not recommended.
            minNormExaggeration = 0f;
            maxNormExaggeration = 1f;
            // A count of 0 emits no detail maps, but the list is still shuffled and still consumes
            // random values.
            minNumOfDetailMaps = 0;
            maxNumOfDetailMaps = 0;    // detail maps are always 0s with alpha for no atmosphere bodies.
            baseRColor = new float[] { 255, 240, 51, 255 };
            baseRColorVariance = new float[] { 10, 0.1f, 0.1f, 0 };
            baseGColor = new float[] { 230, 84, 74, 255 };
            baseGColorVariance = new float[] { 10, 0.1f, 0.1f, 0 };
            baseBColor = new float[] { 15, 11, 3, 255 };
            baseBColorVariance = new float[] { 10, 0.1f, 0.1f, 0 };
            detail1Color = new float[] {0, 0, 0, 0};
            detail1ColorVariance = new float[4];
            detail2Color = new float[] {0, 0, 0, 0};
            detail2ColorVariance = new float[4];
            detail3Color = new float[] {0, 0, 0, 0};
            detail3ColorVariance = new float[4];
            baseMaps = new[] { "base2.png", "base4.png" };
            normMaps = new[] { "norm2.png", "norm4.png"};
            detailMaps = new[] { "detail1.png", "detail2.png", "detail3.png", "detail4.png" }; // These are randomly selected, but detail3 is the only one with 0s alpha
            numOfBaseMaps = baseMaps.Length;
            numOfNormMaps = normMaps.Length;
            matchNormMaps = true; // Does the Number of Normal Maps have to match the Number of Base Maps?
            isInitiated = true;
        }

        public void ThisIsIceAtmos()
        {
            // This base map has stars that preclude a wide variety of tints using just one basemap. Just use at 255 alpha.
            minNormExaggeration = 0f;
            maxNormExaggeration = 1f;
            minNumOfDetailMaps = 1;
            maxNumOfDetailMaps = 2;   // paper3 and paper4 are both pretty thick detail maps, may be too much; paper1 and paper2 thinner may be enough.
            baseRColor = new float[] { 238, 238, 238, 255 };
            baseRColorVariance = new float[] { 10, 0.1f, 0.1f, 0 };
            baseGColor = new float[] { 0, 148, 255, 255 };
            baseGColorVariance = new float[] { 10, 0.1f, 0.1f, 0 };
            baseBColor = new float[] { 202, 221, 255, 255 };
            baseBColorVariance = new float[] { 10, 0.1f, 0.1f, 0 };
            detail1Color = new float[] {255, 255, 255, 28};
            detail1ColorVariance = new float[] { 0, 0, 0, 0.1f };
            detail2Color = new float[] {255, 255, 255, 183};
            detail2ColorVariance = new float[] { 0, 0, 0, 0.1f };
            detail3Color = new float[] {0, 0, 0, 0};
            detail3ColorVariance = new float[4];
            baseMaps = new[] { "base1.png"};
            normMaps = new[] { "norm1.png"};
            detailMaps = new[] { "detail1.png", "detail2.png", "detail3.png", "detail4.png" };
            numOfBaseMaps = baseMaps.Length;
            numOfNormMaps = normMaps.Length;
            matchNormMaps = true; // Does the Number of Normal Maps have to match the Number of Base Maps?
            isInitiated = true;
        }

         public void ThisIsDesertAtmos()
        {
            // paper1 with alpha 255 is a USA-looking desert placeholder, but others will probably be tinted into desert shapes
            minNormExaggeration = 0f;
            maxNormExaggeration = 1f;
            minNumOfDetailMaps = 1;
            maxNumOfDetailMaps = 1;
            baseRColor = new float[] { 238, 188, 144, 255};
            baseRColorVariance = new float[] { 20, 0.15f, 0.15f, 0 };
            baseGColor = new float[] { 213, 176, 118, 255 };
            baseGColorVariance = new float[] { 20, 0.15f, 0.15f, 0 };
            baseBColor = new float[] { 188, 160, 96, 255 };
            baseBColorVariance = new float[] { 20, 0.15f, 0.15f, 0 };
            detail1Color = new float[] {255, 255, 255, 212};
            detail1ColorVariance = new float[] { 0, 0, 0.1f, 0.1f };
            detail2Color = new float[4];
            detail2ColorVariance = new float[4];
            detail3Color = new float[4];
            detail3ColorVariance = new float[4];
            baseMaps = new[] {"base2.png", "base4.png"}; // Each base map is its own kind of base terrain, so you CAN tint each one differently
            normMaps = new[] { "norm2.png", "norm4.png" }; // Same exact order as base maps.
            detailMaps = new[] { "detail1.png", "detail2.png", "detail3.png", "detail4.png" }; // Use with desert colors for non-atmo desert looking worlds.
            numOfBaseMaps = baseMaps.Length;
            numOfNormMaps = normMaps.Length; // Number of Normal Maps to use.
            matchNormMaps = true; // Does the Number of Normal Maps have to match the Number of Base Maps?
            isInitiated = true;
        }


        public void ThisIsDesertNoAtmos()
        {
            minNormExaggeration = 0f;
            maxNormExaggeration = 1f;
            minNumOfDetailMaps = 0;
            maxNumOfDetailMaps = 0;
            baseRColor = new float[] { 238, 188, 144, 255 };
            baseRColorVariance = new float[] { 20, 0.15f, 0.15f, 0 };
            baseGColor = new float[] { 213, 176, 118, 255 };
            baseGColorVariance = new float[] { 20, 0.15f, 0.15f, 0 };
            baseBColor = new float[] { 188, 160, 96, 255 };
            baseBColorVariance = new float[] { 20, 0.15f, 0.15f, 0 };
            detail1Color = new float[4];
            detail1ColorVariance = new float[4];
            detail2Color = new float[4];
            detail2ColorVariance = new float[4];
            detail3Color = new float[4];
            detail3ColorVariance = new float[4];
            baseMaps = new[] { "base2.png", "base4.png" };
            normMaps = new[] { "norm2.png", "norm4.png"};
            detailMaps = new[] { "detail1.png", "detail2.png", "detail3.png", "detail4.png" };
            numOfBaseMaps = baseMaps.Length;
            numOfNormMaps = normMaps.Length;
            matchNormMaps = true; // Does the Number of Normal Maps have to match the Number of Base Maps?
            isInitiated = true;
        }

        public void ThisIsUnknown()
        {
            // Use of alpha is recommended to get a higher variation. Detail map contrast can be tinted to very different colors.
            // Use minNumOfDetailMaps = 1 & maxNumOfDetailMaps = 2 to use less detail maps in a view, or more samples per detail map.
            minNormExaggeration = 0f;
            // With both bounds 0 the exaggeration comes out zero, though its two random draws are
            // still taken.
            maxNormExaggeration = 0f;
            minNumOfDetailMaps = 1;
            maxNumOfDetailMaps = 2;
            baseRColor = new float[] { 157, 123, 123, 255 };
            baseRColorVariance = new float[4];
            baseGColor = new float[] {149, 180, 149, 255 };
            baseGColorVariance = new float[4];
            baseBColor = new float[] { 125, 125, 161, 255 };
            baseBColorVariance = new float[4];
            detail1Color = new float[] { 131, 111, 109, 30 };
            detail1ColorVariance = new float[] { 180, 0, 0.03f, 0.02f };
            detail2Color = new float[] { 93, 94, 106, 35 };
            detail2ColorVariance = new float[] { 180, 0, 0.06f, 0.01f };
            detail3Color = new float[] { 127, 105, 102, 12 };
            detail3ColorVariance = new float[] { 180, 0, 0.1f, 0.01f };
            baseMaps = new[] {"base5.png", "base6.png"}; // only 1 can be used; no alpha values; it's pretty smooth
            normMaps = new[] {"norm5.png"};  // base5 has to use norm5; no alpha values on the norm map; it's pretty smooth
            detailMaps = new[] {"detail5.png", "detail6.png", "detail7.png"}; // all 3 can be used at 128 alpha
            numOfBaseMaps = baseMaps.Length;
            numOfNormMaps = normMaps.Length;
            matchNormMaps = false;
            isInitiated = true;
        }
    }

    public class ShaderStringBuilder
    {
        private System.Random randomNumber; // Since we have to generate the same string for the same object name, we need to make sure we have the same number and same order of calls.
        /// <summary>
        /// Stays "0" when BuildShaderString gets a type name it does not know.
        /// </summary>
        public string output = "0";
        private static Dictionary<string, int> cr;

        public ShaderStringBuilder(string objName)
        {
            // the name's own hash, the same in every run (string.GetHashCode differs from run to run)
            int seed = 0;
            foreach (char c in objName)
            {
                // Worked example for "ab": 97 after 'a', then 97 * 31 + 98 = 3105. unchecked lets
                // long names wrap instead of throwing in a checked build.
                seed = unchecked(seed * 31 + c);
            }
            randomNumber = new System.Random(seed);
        }

        /// <summary>
        /// Each call continues the same generator, so a second call on one builder gives values
        /// different from the first. An unknown shaderType draws nothing and leaves output as it
        /// was. Draw order is: exaggeration, base cross-fade, three base colors, normal cross-fade,
        /// three detail colors, detail count, shuffle. Reordering or adding draws changes every
        /// generated planet.
        /// </summary>
        public void BuildShaderString(string shaderType)
        {
            var thisShaderType = new ShaderType();
            switch (shaderType)
            {
                case "GasGiant":
                    thisShaderType.ThisIsGasGiant();
                    break;
                case "HotJupiter":
                    thisShaderType.ThisIsHotJupiter();
                    break;
                case "LavaAtmos":
                    thisShaderType.ThisIsLavaAtmos();
                    break;
                case "LavaNoAtmos":
                    thisShaderType.ThisIsLavaNoAtmos();
                    break;
                case "IceAtmos":
                    thisShaderType.ThisIsIceAtmos();
                    break;
                case "DesertAtmos":
                    thisShaderType.ThisIsDesertAtmos();
                    break;
                case "DesertNoAtmos":
                    thisShaderType.ThisIsDesertNoAtmos();
                    break;
                case "Unknown":
                    thisShaderType.ThisIsUnknown();
                    break;   
            }

            if (thisShaderType.isInitiated)
            {
                // The first factor lies in [-1, 1) and the second in [0, 1), so the result spans
                // -(max - min) to +(max - min). With max 1 and min 0 it lies in (-1, 1).
                var normExaggeration = (float)(((randomNumber.NextDouble() * 2) - 1) * randomNumber.NextDouble() *
                                              (thisShaderType.maxNormExaggeration -
                                               thisShaderType.minNormExaggeration));
                // Assigns rather than appends, so output holds only this call's result.
                output = "<shader name=\"Explorer/Exoplanet\" >";
                output += "\n<float name=\"_BaseMapCrossFade\" value=\"" + randomNumber.NextDouble() + "\" />";
                output += "\n<color name=\"_BaseRColor\" value=" + RandomizeColor(thisShaderType.baseRColor, thisShaderType.baseRColorVariance) +
                                 " />";
                output += "\n<color name=\"_BaseGColor\" value=" + RandomizeColor(thisShaderType.baseGColor, thisShaderType.baseGColorVariance) +
                                 " />";
                output += "\n<color name=\"_BaseBColor\" value=" + RandomizeColor(thisShaderType.baseBColor, thisShaderType.baseBColorVariance) +
                                 " />";
                output += "\n<float name=\"_NormalMapCrossFade\" value=\"" + randomNumber.NextDouble() + "\" />";
                output += "\n<float name=\"_NormalMapExaggeration\" value=\"" + normExaggeration.ToString() + "\" />";
                output += "\n<color name=\"_DetailColor1\" value=" +
                                 RandomizeColor(thisShaderType.detail1Color, thisShaderType.detail1ColorVariance) + " />";
                output += "\n<color name=\"_DetailColor2\" value=" +
                                 RandomizeColor(thisShaderType.detail2Color, thisShaderType.detail2ColorVariance) + " />";
                output += "\n<color name=\"_DetailColor3\" value=" +
                                 RandomizeColor(thisShaderType.detail3Color, thisShaderType.detail3ColorVariance) + " />";
                output += "\n</shader>";

                for (var i = 0; i < thisShaderType.numOfBaseMaps; i++)
                {
                    var index = i + 1;
                    // Split at '.' gives name and extension: "base5.png" yields a baseUrl ending
                    // in "base5" and urlExtension ".png". Each name needs a dot, and only the
                    // first two parts are used.
                    var basemaps = thisShaderType.baseMaps[i].ToString().Split('.');
                    output +=
                        "\n<textureSet targetPropertyName=\"_BaseMap" + index.ToString() +
                        "\" source=\"images\" baseUrl=\"$SERVERURL/content/common/textures/exoplanets/";
                    output += basemaps[0] + "\" urlExtension=\"." + basemaps[1] + "\" />";
                }

                for (var i = 0; i < thisShaderType.numOfNormMaps; i++)
                {
                    var index = i + 1;
                    var normmaps = thisShaderType.normMaps[i].ToString().Split('.');
                    output +=
                        "\n<textureSet targetPropertyName=\"_NormalMap" + index.ToString() +
                        "\" source=\"images\" baseUrl=\"$SERVERURL/content/common/textures/exoplanets/";
                    output += normmaps[0] + "\" urlExtension=\"." + normmaps[1] + "\" />";
                }

                // Next's upper bound is exclusive, hence the + 1: min 1 and max 2 gives 1 or 2.
                var numOfDetails = randomNumber.Next(thisShaderType.minNumOfDetailMaps,
                                                     thisShaderType.maxNumOfDetailMaps + 1);
                // Fisher-Yates shuffle, so taking the first numOfDetails entries picks distinct
                // maps. The array belongs to the ShaderType made in this call, so shuffling it in
                // place affects nothing else.
                for (var i = 0; i < thisShaderType.detailMaps.Length; i++)
                {
                    var temp = thisShaderType.detailMaps[i];
                    var randomIndex = randomNumber.Next(i, thisShaderType.detailMaps.Length);
                    thisShaderType.detailMaps[i] = thisShaderType.detailMaps[randomIndex];
                    thisShaderType.detailMaps[randomIndex] = temp;
                }

                if (thisShaderType.maxNumOfDetailMaps >= thisShaderType.minNumOfDetailMaps)
                {
                    for (var i = 0; i < numOfDetails; i++)
                    {
                        var index = i + 1;
                        var detailmaps = thisShaderType.detailMaps[i].ToString().Split('.');
                        output +=
                            "\n<textureSet targetPropertyName=\"_DetailMap" + index.ToString() +
                            "\" source=\"images\" baseUrl=\"$SERVERURL/content/common/textures/exoplanets/";
                        output += detailmaps[0] + "\" urlExtension=\"." + detailmaps[1] + "\" />";
                    }
                }
            }
    }

        /// <summary>
        /// Converts a 0-255 base color to HSB and shifts hue, saturation and brightness by one
        /// shared random factor in [-1, 1) scaled by the variance. Returns "r, g, b, a" in 0-255
        /// with the surrounding quotes included, since callers write value= without them. Normally
        /// takes three values from the generator.
        /// </summary>
        private string RandomizeColor(float[] baseColor, float[] colorVariance)
        {
            var tempColor = new float[3];
            for (var i = 0; i < 3; i++)
                tempColor[i] = baseColor[i]/255;

            var baseColorObj = new Color(tempColor[0], tempColor[1], tempColor[2]);

            // If the math shows you no randomness is taking place, make sure you've set the colorVariance to normalize (0-1)
            var randomColor = new float[3];
            var tempRandomNumber = (float)((randomNumber.NextDouble() * 2) - 1) == 0 ? 0.0001f : (float)((randomNumber.NextDouble() * 2) - 1);
            var baseColorHsb = GetHSB(baseColorObj);
            randomColor[0] = baseColorHsb[0] + (colorVariance[0]/360)*tempRandomNumber;
            randomColor[1] = baseColorHsb[1] + (colorVariance[1]/1)*tempRandomNumber;
            randomColor[2] = baseColorHsb[2] + (colorVariance[2]/1)*tempRandomNumber;

            // Forcing color variance to loop back around if hue is out of range.
            randomColor[0] = randomColor[0] - (float) Math.Floor(randomColor[0]);
            // Alpha gets its own draw and is made non-negative by Math.Abs but not capped. Base
            // 128 with variance 0.5 gives about 0.5 to 255.5, and base 255 with variance 0.1 can
            // reach 280.5.
            var randomColorObj = SetRGB(randomColor[0], randomColor[1], randomColor[2],
                                (Math.Abs((baseColor[3]/255) + ((colorVariance[3]/1)*((float)(randomNumber.NextDouble()*2) - 1)))*255));

            // SetRGB returns channels in 0-1, while alpha is already in 0-255, so only r, g and b
            // are scaled.
            randomColorObj[0] = randomColorObj[0]*255;
            randomColorObj[1] = randomColorObj[1]*255;
            randomColorObj[2] = randomColorObj[2]*255;

            // Output string with final values.
            var colorString = string.Empty;
            // The int casts truncate: 254.9 becomes 254.
            colorString += "\"" + ((int) randomColorObj.r).ToString() + ", ";
            colorString += ((int) randomColorObj.g).ToString() + ", ";
            colorString += ((int) randomColorObj.b).ToString();
            colorString += ", " + ((int) randomColorObj.a).ToString() + "\"";
            return colorString;
        }

        /// <summary>
        /// HSB to RGB, with hue given as 0-1 and scaled to degrees. Within each 60 degree sector
        /// one channel ramps between min and max: hue 30 at saturation 1 and brightness 1 gives (1,
        /// 0.5, 0). Saturation 0 gives gray at the brightness level. Channels are clamped to 0-1;
        /// alpha passes through unclamped.
        /// </summary>
        private Color SetRGB(float hue, float saturation, float brightness, float alpha)
        {
            var red = brightness;
            var green = brightness;
            var blue = brightness;
            if (saturation != 0)
            {
                var max = brightness;
                var dif = brightness*saturation;
                var min = brightness - dif;

                var h = hue*360;

                if (h < 60)
                {
                    red = max;
                    green = h*dif/60 + min;
                    blue = min;
                }
                else if (h < 120)
                {
                    red = -(h - 120)*dif/60 + min;
                    green = max;
                    blue = min;
                }
                else if (h < 180)
                {
                    red = min;
                    green = max;
                    blue = (h - 120)*dif/60 + min;
                }
                else if (h < 240)
                {
                    red = min;
                    green = -(h - 240)*dif/60 + min;
                    blue = max;
                }
                else if (h < 300)
                {
                    red = (h - 240)*dif/60 + min;
                    green = min;
                    blue = max;
                }
                else if (h <= 360)
                {
                    red = max;
                    green = min;
                    blue = -(h - 360)*dif/60 + min;
                }
                else
                {
                    red = 0;
                    green = 0;
                    blue = 0;
                }
            }

            return new Color(Mathf.Clamp01(red), Mathf.Clamp01(green), Mathf.Clamp01(blue), alpha);
        }

        /// <summary>
        /// RGB in 0-1 to hue, saturation and brightness, each in 0-1. Pure red (1, 0, 0) gives hue
        /// 0, pure green 1/3, pure blue 2/3.
        /// </summary>
        private float[] GetHSB(Color col)
        {
            float h, s, b;
            float max = Math.Max(col.r, Math.Max(col.g, col.b));
            float min = Math.Min(col.r, Math.Min(col.g, col.b));
            float dif = max - min;

            b = max;

            // Equal channels include black, where b is 0 and s would otherwise be 0/0.
            if ((max - min) == 0) // Avoid division by zero errors.
            {
                s = 0;
            }
            else
            {
                s = (max - min)/b;
            }

            h = 0;
            if (s != 0)
            {
                float red = ((max - col.r)/6 + dif/2)/dif;
                float green = ((max - col.g)/6 + dif/2)/dif;
                float blue = ((max - col.b)/6 + dif/2)/dif;

                if (max == col.r)
                {
                    h = blue - green;
                }
                else if (max == col.g)
                {
                    h = (1.0f/3.0f) + red - blue;
                }
                else if (max == col.b)
                {
                    h = (2.0f/3.0f) + green - red;
                }

                // Only the red-max case can go negative, when blue exceeds green; adding 1 keeps
                // hue in 0-1.
                if (h < 0)
                {
                    h = h + 1;
                }

                if (h > 1)
                {
                    h = h - 1;
                }
            }

            var convertedColor = new[] {h, s, b};
            return convertedColor;
        }
    }
}
