/*
 * Delegate types for callbacks that take no argument, one character, an array of characters, or an
 * owner and a target.
 */
using Characters.Common;
using Manager;

namespace Commons.Tools
{
    public delegate void Callback();
    public delegate void CallbackCharacter(Character character);
    public delegate void CallbackCharacters(Character[] characters);
    public delegate void CallbackOwnerTarget(Character owner, Character target);
}
