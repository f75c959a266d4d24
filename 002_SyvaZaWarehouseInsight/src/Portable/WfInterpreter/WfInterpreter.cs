/*
 * Runs a block-structured workflow held as XML. The constructor parses it once.
 * StartCustomEventAsync or StartWorkflowFromAsync then pick start blocks by type, copy the
 * caller's context into a case-insensitive dictionary and execute each chain depth first. For
 * every block element WfBlockFactory builds an object whose Execute result decides whether that
 * element's next and child block elements run; a false result stops the rest of the chain and its
 * callers. Value elements are skipped in that walk and evaluated on demand through
 * ExtractValueAsync, which reads the shared LastValue right after the value's block runs.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.WfInterpreter;
using SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter
{
    public class WfInterpreter
    {
        public string WorkFlowName { get; set; }
        public string WorkFlowXML { get; set; }
        public string OverrideCode { get; set; }
        public bool HasOverrides { get; set; }
        public XDocument WorkFlowDoc { get; set; }
        /// <summary>
        /// Shared result slot. ExtractValueAsync reads it right after running a value's block, so
        /// it holds whatever the most recently executed block stored, or an older value if that
        /// block stored nothing.
        /// </summary>
        public object LastValue { get; set; }
        public IWorkflowPage Page { get; set; }

        private WfBlockFactory Factory { get; set; }

        #region Constructors and Destructors
        /// <summary>
        /// Parses wfXml immediately, so malformed XML throws from the constructor. Any non-empty
        /// override code turns on the override lookups in StartCustomEventAsync.
        /// </summary>
        public WfInterpreter( string wfName, string wfXml, string overrideCode )
        {
            this.WorkFlowName = wfName;
            this.WorkFlowXML = wfXml;
            this.OverrideCode = overrideCode;
            this.HasOverrides = !string.IsNullOrEmpty( overrideCode );
            this.Factory = new WfBlockFactory();

            this.LoadWorkFlowDoc();
        }
        protected void LoadWorkFlowDoc()
        {
            this.WorkFlowDoc = XDocument.Parse( this.WorkFlowXML );
        }
        #endregion Constructors and Destructors

        #region Methods

        /// <summary>
        /// Runs every customevent block whose title value equals customEventName, ignoring case
        /// under the current culture, with optional pre and post override events around it. Returns
        /// false only when a pre override exists and is marked Handled or its own run returned
        /// false. The outcome of the matching blocks is not part of the result.
        /// </summary>
        public async Task<bool> StartCustomEventAsync( string customEventName, Dictionary<string, object> context )
        {
            App.Logger.Trace( "Start WfInterpreter::StartCustomEventAsync" );
            bool keepGoing = true;
            // The type attribute is matched exactly here, so only blocks stored as lowercase
            // customevent are found, even though the factory accepts any casing.
            IEnumerable<XElement> customEventBlocks = this.GetBlocksByName( "customevent" );

            List<XElement> matchingBlocks = new List<XElement>();

            foreach( XElement customEventBlock in customEventBlocks )
            {
                // Evaluating a title runs the title value's block against the caller's own
                // context. Through ExtractValueAsync it also stores the result under
                // context["title"], so the caller's dictionary changes even when nothing matches.
                if( string.Compare( await this.ExtractValueAsync( context, customEventBlock, "title" ), customEventName, StringComparison.CurrentCultureIgnoreCase ) == 0 )
                {
                    matchingBlocks.Add( customEventBlock );
                }
            }

            if( this.HasOverrides )
            {
                // A pre override re-enters this method with its own event name and the same
                // context. If it is marked Handled, keepGoing becomes false whatever the override
                // returned, and the matching blocks are skipped.
                WorkflowOverrideEvent preOverrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent( this.OverrideCode, OverrideEvent.Custom, true, customEventName );
                if( preOverrideEvent != null )
                {
                    keepGoing = await this.StartCustomEventAsync( preOverrideEvent.OverrideEventName, context );

                    keepGoing = (!preOverrideEvent.Handled) && keepGoing;
                }
            }

            if( keepGoing )
            {
                // Runs on a copy of the context, so changes made by these blocks do not reach the
                // caller's dictionary. The did-something result is discarded.
                await this.StartWorkflowOnBlocksAsync( matchingBlocks, context );
            }

            if( this.HasOverrides )
            {
                // The post override runs even when a pre override suppressed the main blocks. It
                // is given Page.GetPageContext() rather than the context passed in, so Page must
                // be set whenever a post override exists.
                WorkflowOverrideEvent postOverrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent( this.OverrideCode, OverrideEvent.Custom, false, customEventName );
                if( postOverrideEvent != null )
                {
                    await this.StartCustomEventAsync( postOverrideEvent.OverrideEventName, this.Page.GetPageContext() );
                }
            }

            App.Logger.Trace( "Stop WfInterpreter::StartCustomEventAsync" );
            return keepGoing;
        }

        public async Task<bool> StartWorkflowFromAsync( string initialBlock, Dictionary<string, object> copyFrom )
        {
            IEnumerable<XElement> blocks = this.GetBlocksByName( initialBlock );

            return await this.StartWorkflowOnBlocksAsync( blocks, copyFrom );
        }


        private IEnumerable<XElement> GetBlocksByName( string blockName )
        {
            return from el in this.WorkFlowDoc.Descendants() where el.Name.LocalName == "block" && (string)el.Attribute( "type" ) == blockName select el;
        }

        private async Task<bool> StartWorkflowOnBlocksAsync( IEnumerable<XElement> blocks, Dictionary<string, object> copyFrom )
        {
            bool didSomething = false;

            // Blocks write into this copy, not into copyFrom. The workflow key is set after
            // copying, so it replaces any workflow entry the caller passed.
            Dictionary<string, object> context = CopyContext( copyFrom );

            context[ "workflow" ] = this.WorkFlowName;

            if( blocks != null )
            {
                foreach( XElement block in blocks )
                {
                    didSomething = true;
                    if( !await this.ExecuteWorkflowOnElementAsync( block, context ) )
                    {
                        break;
                    }
                }
            }

            return didSomething;
        }


        /// <summary>
        /// Shallow copy: the values are shared with copyFrom and only the dictionary is new. Keys
        /// compare case-insensitively under the invariant culture, so if copyFrom held both Item
        /// and ITEM, the one enumerated later overwrites the other. A null copyFrom throws
        /// NullReferenceException at the Keys access.
        /// </summary>
        public static Dictionary<string, object> CopyContext( Dictionary<string, object> copyFrom )
        {
            Dictionary<string, object> context = new Dictionary<string, object>( StringComparer.InvariantCultureIgnoreCase );

            foreach( string key in copyFrom.Keys )
            {
                context[ key ] = copyFrom[ key ];
            }

            return context;
        }

        public async Task<bool> ExecuteWorkflowOnElementAsync( XElement element, Dictionary<string, object> context )
        {
            bool keepGoing = false;
            if( await this.ExecuteWorkflowFromThisElementAsync( element, context ) )
            {
                keepGoing = await this.ExecuteNextNodesAsync( element, context, true, true );
            }

            return keepGoing;
        }

        public async Task<bool> ExecuteWorkflowFromThisElementAsync( XElement element, Dictionary<string, object> context )
        {
            bool keepGoing = false;
            // A next element only wraps the following block, so it returns true and lets
            // ExecuteWorkflowOnElementAsync descend into it. Element names other than next, block
            // and value throw err_unknown_element.
            switch( element.Name.LocalName.ToLower() )
            {
                case "next":
                    keepGoing = true;
                    break;

                case "block":
                    keepGoing = await this.EvaluateBlockWorkflowAsync( element, context );
                    break;

                case "value":
                    keepGoing = await this.EvaluateValueWorkflowAsync( element, context );
                    break;
                default:
                    throw new Exception( string.Format( TranslationManager.Instance.GetTranslation( "err_unknown_element" ), element.Name ) );
            }

            return keepGoing;
        }

        private async Task<bool> ExecuteNextNodesAsync( XElement element, Dictionary<string, object> context, bool allowNext, bool allowBlocks )
        {
            bool keepGoing = true;

            IEnumerable<XElement> nextElements = null;

            if( allowNext & allowBlocks )
            {
                nextElements = from el in element.Elements() where el.Name.LocalName == "next" || el.Name.LocalName == "block" select el;
            }
            else if( allowNext )
            {
                nextElements = from el in element.Elements() where el.Name.LocalName == "next" select el;
            }
            else if( allowBlocks )
            {
                nextElements = from el in element.Elements() where el.Name.LocalName == "block" select el;
            }

            // With no matching children the loop doesn't run and the result stays true. Each child
            // goes through ExecuteWorkflowOnElementAsync, so its whole next chain is followed
            // recursively before the following sibling runs.
            foreach( XElement block in nextElements )
            {
                keepGoing = await this.ExecuteWorkflowOnElementAsync( block, context );
                if( !keepGoing )
                {
                    break;
                }
            }

            return keepGoing;
        }

        private async Task<bool> EvaluateValueWorkflowAsync( XElement element, Dictionary<string, object> context )
        {
            XElement blockElement = XmlTools.SelectSingleNode( element, "block" );
            return await this.ExecuteWorkflowFromThisElementAsync( blockElement, context );
        }

        private async Task<bool> EvaluateBlockWorkflowAsync( XElement blockElement, Dictionary<string, object> context )
        {
            bool keepGoing = false;

            IWfBlock block = null;

            // Factory exceptions for unknown or retired types are thrown outside the try below, so
            // they propagate instead of being shown here.
            block = this.Factory.GetBlock( context, blockElement, this );

            if( block != null )
            {
                try
                {
                    keepGoing = await block.Execute();
                }
                catch (Exception ex)
                {
                    // A failure inside Execute is shown through WMDMExceptionHandle without a page
                    // and becomes false, which stops this chain and every enclosing one.
                    keepGoing = false;
                    WMDMExceptionHandle.ShowErrorMessage((Xamarin.Forms.Page)null, "", ex, true);
                }
            }

            return keepGoing;
        }

        /// <summary>
        /// Without a value named valueBlock: a given default is returned without running anything;
        /// with no default, the first value child of any name is used, and err_missing_value is
        /// thrown if there is none. After the run, LastValue is returned as a string and stored raw
        /// in the context. For example, with valueBlock "title" and a block leaving 5 in LastValue,
        /// the method returns "5" and sets context["title"] = 5. With an empty valueBlock nothing
        /// is stored and an empty string is returned.
        /// </summary>
        public async Task<string> ExtractValueAsync( Dictionary<string, object> context, XElement sourceBlock, string valueBlock, string defaultValue = null )
        {
            string quickVariable = string.Empty;

            XElement valueElement = this.GetValueNode( sourceBlock, valueBlock );
            if( valueElement == null )
            {
                if( defaultValue == null )
                {
                    valueElement = this.GetValueNode( sourceBlock );
                }
                else
                {
                    return defaultValue;
                }
            }

            if( valueElement == null )
            {
                throw new Exception( string.Format( TranslationManager.Instance.GetTranslation( "err_missing_value" ), XmlTools.GetOuterXML( sourceBlock ) ) );
            }

            // The keep-going result is ignored here, so a value block that returns false does not
            // stop the block that asked for the value.
            await this.ExecuteWorkflowFromThisElementAsync( valueElement, context );

            if( !string.IsNullOrEmpty( valueBlock ) )
            {
                quickVariable = Convert.ToString( this.LastValue );
                context[ valueBlock ] = this.LastValue;
            }

            return quickVariable;
        }

        public XElement GetValueNode( XElement element, string nameAttribute )
        {
            IEnumerable<XElement> nodes = from el in element.Elements() where el.Name.LocalName == "value" && (string)el.Attribute( "name" ) == nameAttribute select el;
            if( nodes.Count() > 0 )
            {
                return nodes.First();
            }

            return null;
        }

        public XElement GetValueNode( XElement element )
        {
            return (from el in element.Elements() where el.Name.LocalName == "value" select el).FirstOrDefault();
        }

        public string GetFieldValue( XElement blockElement )
        {
            return this.GetFieldValue( blockElement, string.Empty );
        }

        public string GetFieldValue( XElement blockElement, string fieldName )
        {
            return this.GetFieldValue( blockElement, fieldName, true );
        }

        /// <summary>
        /// An empty fieldName takes the first field child of any name. A missing field throws
        /// err_missing_field when throwError is true and otherwise yields an empty string. A found
        /// field returns its inner XML, so any markup inside it is kept as text.
        /// </summary>
        public string GetFieldValue( XElement blockElement, string fieldName, bool throwError )
        {
            string quickVariable = string.Empty;
            XElement fieldElement = null;
            if( string.IsNullOrEmpty( fieldName ) )
            {
                fieldElement = (from el in blockElement.Elements() where el.Name.LocalName == "field" select el).FirstOrDefault();
            }
            else
            {
                fieldElement = (from el in blockElement.Elements() where el.Name.LocalName == "field" && (string)el.Attribute( "name" ) == fieldName select el).FirstOrDefault();
            }

            if( fieldElement == null )
            {
                if( throwError )
                {
                    throw new Exception( string.Format( TranslationManager.Instance.GetTranslation( "err_missing_field" ), fieldName, XmlTools.GetOuterXML( blockElement ) ) );
                }
            }
            else
            {
                quickVariable = Convert.ToString( XmlTools.GetInnerXML( fieldElement ) );
            }

            return quickVariable;
        }

        /// <summary>
        /// A missing or empty field gives defaultValue. Otherwise Convert.ToInt32 parses the text,
        /// so "12" gives 12 and non-numeric text throws a FormatException.
        /// </summary>
        public int GetFieldValueAsInt( XElement blockElement, string fieldName, int defaultValue )
        {
            int retVal = defaultValue;
            string temp = this.GetFieldValue( blockElement, fieldName, false );
            if( !string.IsNullOrEmpty( temp ) )
            {
                retVal = Convert.ToInt32( temp );
            }

            return retVal;
        }


        /// <summary>
        /// Runs only the block children of the statement, ignoring next elements. The stored flag
        /// is true when the body ran through or has no blocks, and false when a block stopped it.
        /// </summary>
        public async Task ExecuteIfDoBlockAsync( Dictionary<string, object> context, XElement statement )
        {
            bool result = await this.ExecuteNextNodesAsync( statement, context, false, true );

            context[ "last_statement_result" ] = result;
        }

        public bool HasBlock( string blockname )
        {
            return XmlTools.SelectSingleNode( this.WorkFlowDoc.Root, "block", "type", blockname ) != null;
        }

        #endregion Methods
    }
}
