/*
 * Attributes that a game's classes carry to say what their use needs of the device: the lowest
 * platform API level and the privileges; a class may carry several of each.
 */
using System;

namespace UnityEngine.Lumin
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class UsesLuminPlatformLevelAttribute : Attribute
    {
        public uint platformLevel { get; private set; }

        public UsesLuminPlatformLevelAttribute(uint platformLevel)
        {
            this.platformLevel = platformLevel;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class UsesLuminPrivilegeAttribute : Attribute
    {
        public string privilege { get; private set; }

        public UsesLuminPrivilegeAttribute(string privilege)
        {
            this.privilege = privilege;
        }
    }
}
