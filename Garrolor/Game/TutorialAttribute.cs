/*
 * An empty internal attribute with no members, usable only as a marker.
 */
using System;

namespace Garrolor.Game
{
  internal class TutorialAttribute : Attribute
  {
  }
}
