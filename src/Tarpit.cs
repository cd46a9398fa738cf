/*
 * A Pit that adds no behaviour of its own.
 */
using UnityEngine;

public class Tarpit : Pit
{
}
