using System;
using System.Collections.Generic;
using GarageGames.Torque.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlatformerStarter
{
	//! Command processors are ICommandListeners that can contain multiple listeners, recursively
	//! calling each child to find the right command to call
	public class CommandProcessor : ICommandListener
	{
		//////////////////////////////////////////////////////////////////////////
		// Member variables
		//////////////////////////////////////////////////////////////////////////

		//! The keyword is the first argument indicating that the command is intended for this command processor
		private string _keyword;
		//! Map of keyword to listeners
		protected Dictionary<string, ICommandListener> _mapListeners = new Dictionary<string, ICommandListener>();

		//////////////////////////////////////////////////////////////////////////
		// Constructors
		//////////////////////////////////////////////////////////////////////////
		public CommandProcessor(string keyword)
		{
			_keyword = keyword;
		}

		//////////////////////////////////////////////////////////////////////////
		// Methods
		//////////////////////////////////////////////////////////////////////////
		//! Adds a child command listener
		public void AddCommandListener(string keyword, ICommandListener listener)
		{
			// A repeated keyword replaces the earlier listener.
			_mapListeners[keyword] = listener;
		}
		//! Execute the command with the given arguments, finding the appropriate
		//! child command processor to run
		public virtual bool OnCommand(string[] arguments)
		{
			return OnCommand(arguments, 0);
		}
		public virtual bool OnCommand(string[] arguments, int startArgument)
		{
			int nextArgument = startArgument + 1;
			// If we match the current command, move to the next argument to check against our children
			// Unless we don't have a keyword
			if (startArgument == 0 && _keyword == null)
			{
				nextArgument = 0;
			}

			// A keyword with nothing after it names no child; the caller logs the failure and help.
			if (nextArgument >= arguments.Length)
				return false;

			// First, verify that the next argument is a listener we know
			if (_mapListeners.ContainsKey(arguments[nextArgument]))
			{
				// The child starts at the matched argument, its own keyword, so a child processor
				// looks one argument further among its children.
				bool result = _mapListeners[arguments[nextArgument]].OnCommand(arguments, nextArgument);
				if (!result)
				{
					DevConsole.Error(arguments[nextArgument] + " failed.");
					ShowHelp(arguments, nextArgument);
				}
				return result;
			}
			else
			{
				DevConsole.Error("Invalid argument '" + arguments[nextArgument] + "'");
				return false;
			}
		}
		//! Show help for the command processor, interpreting the arguments from the console
		public void ShowHelp(string[] arguments)
		{
			ShowHelp(arguments, 0);
		}
		public void ShowHelp(string[] arguments, int startArgument)
		{
			// Help walks one argument deeper per nesting level, so "a b" shows help for child b of
			// processor a.
			int nextArgument = startArgument;
			if (arguments.Length > nextArgument)
			{
				string argument = arguments[nextArgument];
				if (_mapListeners.ContainsKey(argument))
				{
					CommandProcessor processor = _mapListeners[argument] as CommandProcessor;
					if (processor != null)
					{
						processor.ShowHelp(arguments, startArgument + 1);
					}
					else
					{
						DevConsole.Log(arguments[startArgument] + ": " + _mapListeners[argument].GetDescription()
							+ " USAGE: " + argument + " " + _mapListeners[argument].GetUsage());
					}
				}
				else
				{
					DevConsole.Warning(
						arguments[startArgument] + ": The argument '" + argument + "' is unrecognized.");
				}
			}
			else
			{
				// No argument follows this processor's keyword, the one before startArgument: the
				// help is its own.
				if (startArgument > 0 && arguments.Length >= startArgument)
				{
					DevConsole.Log(arguments[startArgument - 1] + ": " + GetDescription() + " USAGE: "
						+ GetUsage(arguments[startArgument - 1]));
				}
			}
		}
		//! Returns the description for this command processor
		public virtual string GetDescription()
		{
			return null;
		}
		//! Get the proper usage for this command processor
		public virtual string GetUsage()
		{
			return GetUsage(_keyword);
		}
		//! Builds the full usage string for the command processor and its
		//! children. Adding onto the usage string given and making it acurrate
		//! for the command processor with its children.
		public virtual string GetUsage(string usage)
		{
			if (_mapListeners.Count > 0)
			{
				// Children are listed as <c1|c2|...>; the trailing bar is trimmed after the loop.
				// Nested processors expand recursively.
				usage += " <";
				foreach (KeyValuePair<string, ICommandListener> entry in _mapListeners)
				{
					usage += (entry.Value.GetUsage()) + "|";
				}
				usage = usage.Substring(0, usage.Length - 1);
				usage += ">";
			}
			return usage;
		}
		//! Display all possible command line completions
		public void ListCompletionOptions(string[] arguments)
		{
			ListCompletionOptions(arguments, 0);
		}
		public void ListCompletionOptions(string[] arguments, int startArgument)
		{
			// Only the lookup key is lowercased; keys registered in mixed case never match.
			string keyword = arguments[startArgument].Trim().ToLower();

			// Descend only when a later argument exists; on the last argument every key with that
			// prefix is listed instead.
			if (startArgument < (arguments.Length - 1) && _mapListeners.ContainsKey(keyword))
			{
				ICommandListener listener = _mapListeners[keyword];
				if (listener is CommandProcessor)
				{
					(listener as CommandProcessor).ListCompletionOptions(arguments, startArgument + 1);
					return;
				}
			}
			foreach (KeyValuePair<string, ICommandListener> entry in _mapListeners)
			{
				if (entry.Key.StartsWith(keyword))
				{
					DevConsole.Log("\t" + entry.Key + " " + entry.Value.GetUsage(), Color.Yellow, true);
				}
			}
		}
	}


}
