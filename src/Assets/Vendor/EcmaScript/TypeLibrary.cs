/*
 * Keeps one shared table from CLR types to the IdentifierEnvironment that describes their members.
 * Adding a definition for a type already present copies its identifiers into the stored
 * environment instead of replacing it, and lookups fall back along the base-type chain to the
 * nearest registered ancestor.
 */
using System;
using System.Collections;

namespace EcmaScript
{
    public class TypeLibrary
    {
        private Hashtable typeLibrary;

        private TypeLibrary()
        {
            typeLibrary = new Hashtable();
        }

        /// <summary>
        /// Created by the first Get call and shared by all later callers.
        /// </summary>
        private static TypeLibrary instance = null;
        public static TypeLibrary Get()
        {
            if (instance == null)
            {
                instance = new TypeLibrary();
            }
            return instance;
        }

        public void AddTypeDefinition(Type type, IdentifierEnvironment definition)
        {
            if (typeLibrary.ContainsKey(type))
            {
                IdentifierEnvironment oldIe = (IdentifierEnvironment)typeLibrary[type];
                foreach (String id in definition.identifierNames)
                {
                    // Names already present are overwritten; the passed definition object itself
                    // is not stored.
                    oldIe.PutIdentifier(id, definition.GetIdentifierFlat(id));
                }
            }
            else
            {
                typeLibrary[type] = definition;
            }
        }

        public IdentifierEnvironment GetTypeDefinition(Type type)
        {
            // a closed generic type (TransitionController<float> ...) gets its definition from its exposed members
            if (type.IsGenericType && !type.ContainsGenericParameters && !typeLibrary.ContainsKey(type))
            {
                // The result is not kept; the lookup below then runs as for any other type.
                new IdentifierEnvironment(type.Name, type);
            }
            Type keyType = type;
            // Example: if only a base class is registered, a derived type gets the base's
            // environment; null is returned when no type in the chain is registered.
            while (keyType != null)
            {
                if (typeLibrary.ContainsKey(keyType))
                {
                    return (IdentifierEnvironment)typeLibrary[keyType];
                }
                keyType = keyType.BaseType;
            }
            return null;
        }
    }
}
