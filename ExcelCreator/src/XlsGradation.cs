/*
 * Holds an ordered list of color stops, each a percentage paired with a color, plus a type value,
 * and turns them into a series of band-drawing calls on an XlsDraw. Stops are filled by Add and
 * the type by SetType, both before Draw, which reads both. Draw splits the type into a direction
 * and a variation, then, for each pair of neighbouring stops, calls DrawGradation2 once with a
 * mode number and a start and end percentage derived from the stops. Some variations mirror or
 * halve the percentages so the same stops produce reversed or symmetric fills.
 */
namespace ExcelCreator
{
   using System.Drawing;
   //*****************************************************************************
   //
   // XlsGradation
   //
   //***************************************************************************
   public class   XlsGradation{
      /// <summary>
      /// m_nCount is both the number of stops added and the index of the next free slot; m_nType
      /// packs a direction and a variation that Draw extracts by ANDing with the agtBIAS and
      /// agbBIAS masks.
      /// </summary>
      int      m_nCount, m_nType;
      /// <summary>
      /// Parallel arrays: index i of m_alPer and index i of m_alColor together describe one stop.
      /// </summary>
      byte[]   m_alPer;
      Color[]  m_alColor;   

      //=====================================================================
      //
      // constructor
      //
      //=====================================================================   
      /// <include file='ApiDocs.xml' path="//Member[@name='M:ExcelCreator.XlsGradation.#ctor']/Docs/*"/>
      public XlsGradation(){
         // With zero stops, and also with only one, Draw issues no calls, because every loop pairs
         // stop i-1 with stop i.
         m_nCount= m_nType= 0;
         // Capacity is fixed at 100 stops and never grows, so the 101st Add throws
         // IndexOutOfRangeException.
         m_alPer= new byte[100];
         m_alColor= new Color[100];
      }
      
      //=====================================================================
      //
      // Add
      //      $bPer:% $nColor:Color
      //=====================================================================   
      /// <include file='ApiDocs.xml' path="//Member[@name='M:ExcelCreator.XlsGradation.Add(System.Byte,System.Drawing.Color)']/Docs/*"/>
      public  void  Add(byte bPer,Color clrColor){
         // Stops are stored in call order with no sorting, range check or duplicate check; Draw
         // treats each consecutive pair as one band, so callers must add them in the order they
         // should appear.
         m_alPer[m_nCount]= bPer;
         m_alColor[m_nCount]= clrColor;
         m_nCount++;
      }

      //=====================================================================
      //
      // SetType
      //      
      //=====================================================================   
      /// <include file='ApiDocs.xml' path="//Member[@name='M:ExcelCreator.XlsGradation.SetType(System.Int32)']/Docs/*"/>
      public  void  SetType(int nType){
         // Not validated here; a direction or variation that matches no case in Draw makes Draw
         // draw nothing.
         m_nType= nType;
      }

      //=====================================================================
      //
      // Draw
      //      
      //=====================================================================   
      /// <include file='ApiDocs.xml' path="//Member[@name='M:ExcelCreator.XlsGradation.Draw(ExcelCreator.XlsDraw,System.Drawing.Rectangle,System.Drawing.Point[])']/Docs/*"/>
      public  void  Draw(XlsDraw xlsdraw, Rectangle rc, Point[] pt){
         // The outer switch picks the direction from the agtBIAS bits and each inner switch picks
         // the variation from the agbBIAS bits; together they choose the mode number passed to
         // DrawGradation2 and how the percentages are mapped.
         switch( (xlGradationType)(m_nType & (int)xlGradationType.agtBIAS) ){
          case xlGradationType.agtHorz:
            switch( (xlGradationType)(m_nType & (int)xlGradationType.agbBIAS) ){
             // Variation1 passes each band unchanged: stops (0,red),(100,blue) give one call from
             // 0 to 100, red to blue.
             case xlGradationType.agbVariation1:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,1,
                     m_alPer[i-1],m_alPer[i],m_alColor[i-1],m_alColor[i]);
               }
               break;
             // Variation2 mirrors each percentage p to 100-p and swaps the pair's colors, so the
             // same stops give 0 to 100, blue to red.
             case xlGradationType.agbVariation2:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,1,
                     100-m_alPer[i],100-m_alPer[i-1],m_alColor[i],m_alColor[i-1]);
               }
               break;
             // Variation4 halves the percentages in two passes: the first maps them into 50..100,
             // the second mirrors them into 0..50. Stops (0,red),(100,blue) give 50 to 100 red to
             // blue, then 0 to 50 blue to red, so the first color sits in the middle. Halving is
             // integer division: a stop at 25 becomes 62 and 38.
             case xlGradationType.agbVariation4:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,1,
                     50+m_alPer[i-1]/2,50+m_alPer[i]/2,m_alColor[i-1],m_alColor[i]);
               }
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,1,
                     50-m_alPer[i]/2,50-m_alPer[i-1]/2,m_alColor[i],m_alColor[i-1]);
               }
               break;
             // Variation3 is the reverse symmetric case: the same stops give 50 to 100 blue to
             // red, then 0 to 50 red to blue, putting the first color at both ends and the last in
             // the middle.
             case xlGradationType.agbVariation3:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,1,
                     100-m_alPer[i]/2,100-m_alPer[i-1]/2,m_alColor[i],m_alColor[i-1]);
               }
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,1,
                     m_alPer[i-1]/2,m_alPer[i]/2,m_alColor[i-1],m_alColor[i]);
               }
               break;
            }//switch
            break;
          // Same four percentage mappings as the horizontal branch, but with mode 2.
          case xlGradationType.agtVert:
            switch( (xlGradationType)(m_nType & (int)xlGradationType.agbBIAS) ){
             case xlGradationType.agbVariation1:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,2,
                     m_alPer[i-1],m_alPer[i],m_alColor[i-1],m_alColor[i]);
               }
               break;
             case xlGradationType.agbVariation2:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,2,
                     100-m_alPer[i],100-m_alPer[i-1],m_alColor[i],m_alColor[i-1]);
               }
               break;
             case xlGradationType.agbVariation3:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,2,
                     100-m_alPer[i]/2,100-m_alPer[i-1]/2,m_alColor[i],m_alColor[i-1]);
               }
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,2,
                     m_alPer[i-1]/2,m_alPer[i]/2,m_alColor[i-1],m_alColor[i]);
               }
               break;
             case xlGradationType.agbVariation4:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,2,
                     50+m_alPer[i-1]/2,50+m_alPer[i]/2,m_alColor[i-1],m_alColor[i]);
               }
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,2,
                     50-m_alPer[i]/2,50-m_alPer[i-1]/2,m_alColor[i],m_alColor[i-1]);
               }
               break;
            }
            break;
          // Same four mappings again with mode 3.
          case xlGradationType.agtRightUp:
            switch( (xlGradationType)(m_nType & (int)xlGradationType.agbBIAS) ){
             case xlGradationType.agbVariation1:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,3,
                     m_alPer[i-1],m_alPer[i],m_alColor[i-1],m_alColor[i]);
               }
               break;
             case xlGradationType.agbVariation2:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,3,
                     100-m_alPer[i],100-m_alPer[i-1],m_alColor[i],m_alColor[i-1]);
               }
               break;
             case xlGradationType.agbVariation3:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,3,
                     100-m_alPer[i]/2,100-m_alPer[i-1]/2,m_alColor[i],m_alColor[i-1]);
               }
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,3,
                     m_alPer[i-1]/2,m_alPer[i]/2,m_alColor[i-1],m_alColor[i]);
               }
               break;
             case xlGradationType.agbVariation4:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,3,
                     50+m_alPer[i-1]/2,50+m_alPer[i]/2,m_alColor[i-1],m_alColor[i]);
               }
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,3,
                     50-m_alPer[i]/2,50-m_alPer[i-1]/2,m_alColor[i],m_alColor[i-1]);
               }
               break;
            }
            break;
          // Same four mappings again with mode 4.
          case xlGradationType.agtRightDown:
            switch( (xlGradationType)(m_nType & (int)xlGradationType.agbBIAS) ){
             case xlGradationType.agbVariation1:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,4,
                     m_alPer[i-1],m_alPer[i],m_alColor[i-1],m_alColor[i]);
               }
               break;
             case xlGradationType.agbVariation2:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,4,
                     100-m_alPer[i],100-m_alPer[i-1],m_alColor[i],m_alColor[i-1]);
               }
               break;
             case xlGradationType.agbVariation3:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,4,
                     100-m_alPer[i]/2,100-m_alPer[i-1]/2,m_alColor[i],m_alColor[i-1]);
               }
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,4,
                     m_alPer[i-1]/2,m_alPer[i]/2,m_alColor[i-1],m_alColor[i]);
               }
               break;
             case xlGradationType.agbVariation4:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,4,
                     50+m_alPer[i-1]/2,50+m_alPer[i]/2,m_alColor[i-1],m_alColor[i]);
               }
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,4,
                     50-m_alPer[i]/2,50-m_alPer[i-1]/2,m_alColor[i],m_alColor[i-1]);
               }
               break;
            }
            break;
          // Here the variation chooses the mode, 5 through 8, and percentages and colors are
          // always passed unchanged.
          case xlGradationType.agtCorner:
            switch( (xlGradationType)(m_nType & (int)xlGradationType.agbBIAS) ){
             case xlGradationType.agbVariation1:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,5,
                     m_alPer[i-1],m_alPer[i],m_alColor[i-1],m_alColor[i]);
               }
               break;
             case xlGradationType.agbVariation2:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,6,
                     m_alPer[i-1],m_alPer[i],m_alColor[i-1],m_alColor[i]);
               }
               break;
             case xlGradationType.agbVariation3:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,7,
                     m_alPer[i-1],m_alPer[i],m_alColor[i-1],m_alColor[i]);
               }
               break;
             case xlGradationType.agbVariation4:
               for(int i=1;i < m_nCount;i++){
                  xlsdraw.DrawGradation2(rc,pt,8,
                     m_alPer[i-1],m_alPer[i],m_alColor[i-1],m_alColor[i]);
               }
               break;
            }
            break;
          // Both handled variations use mode 9; Variation3 and Variation4 match no case here and
          // draw nothing.
          case xlGradationType.agtCenter:
            switch( (xlGradationType)(m_nType & (int)xlGradationType.agbBIAS) ){
             case xlGradationType.agbVariation1:
               // Runs from the last band to the first with mirrored percentages, so calls come out
               // in reverse order. Stops (0,red),(40,green),(100,blue) give 0 to 60 blue to green,
               // then 60 to 100 green to red.
               for(int i=m_nCount-1;i>= 1;i--){
                  xlsdraw.DrawGradation2(rc,pt,9,
                     100-m_alPer[i],100-m_alPer[i-1],m_alColor[i],m_alColor[i-1]);
               }
               break;
             case xlGradationType.agbVariation2:
               for(int i=1;i < m_nCount;i++){
                  // Variation2 runs forward with the stops unchanged, like the other directions'
                  // Variation1.
                  xlsdraw.DrawGradation2(rc,pt,9,
                     m_alPer[i-1],m_alPer[i],m_alColor[i-1],m_alColor[i]);
               }
               break;
            }
            break;
         }//switch
      }
   }
}
